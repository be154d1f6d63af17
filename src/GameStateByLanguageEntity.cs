/*
 * Per-language player progress. The constructor zeroes every counter and gives every collection an
 * empty, non-null value, so callers can append without null checks. Two computed properties turn
 * the zero-based CurrentLevelIndex into display text: one for the single level and one for the
 * 50-level block that holds it.
 */
using System.Collections.Generic;

public class GameStateByLanguageEntity
{
    public GameStateByLanguageEntity()
    {
        CurrentLevelIndex = 0;
        LastRewardCoinsLevelIndex = 0;
        WordStates= new LevelWordState[0];
        WordFoundStates = new List<string>();
        HiddenWordsFound = 0;
        ReportedMissingWords = new List<string>();
        LastDifficulty = 0;
        LastDifficultyCountWinsLosesInRow = 0;
        MatchIDsCounted = new List<string>();
    }
    public int CurrentLevelIndex;
    public int LastRewardCoinsLevelIndex;
    public LevelWordState[] WordStates;
    public List<string> WordFoundStates;
    public int HiddenWordsFound;
    public List<string> ReportedMissingWords;
    public int LastDifficulty;
    public int LastDifficultyCountWinsLosesInRow;
    public List<string> MatchIDsCounted;

    public string LevelName
    {
        get
        {
            // Adds one and pads to four digits, so index 6 gives "Level 0007"; an index of 9999
            // prints five digits.
            return "Level " + (CurrentLevelIndex + 1).ToString("0000");
        }
    }

    public string LevelRange
    {
        get
        {
            // Integer division rounds down to the start of a block of 50, e.g. index 73 gives
            // blockStart = 50 and "Level 51-100".
            int blockStart = (CurrentLevelIndex / 50) * 50;
            int firstLevel = blockStart + 1;
            // The range is inclusive, so 51 plus 49 gives 100.
            int lastLevel = firstLevel + 50 - 1;
            return "Level " + firstLevel + "-" + lastLevel;
        }
    }
}
