/*
 * Keeps one persistent game-state object that loads and saves the player's progress, runs the
 * single-player word levels and runs two-player turn-based matches through Google Play Games. On
 * Awake the first instance survives scene loads and restores the global state and the per-language
 * state from PlayerPrefs, where each is stored as Base64 JSON checked against an MD5 hash. It also
 * parses the translation and level XML assets and registers the match and invitation callbacks.
 * Single-player play goes NextLevel, then InitializeLevel, then SetupLevelState, while ShowLetter
 * and WordGuessed change the current level's word states. A match goes from creation or acceptance
 * into OnMatchStarted and HandleMatch; StartPlayTurn builds or decodes a shared MatchStateEntity,
 * UpdateMatchState records the words found, TakeTurn sends the state back or finishes the match,
 * and GetMatchResult scores it and adjusts the next difficulty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Xml.Linq;
using System.Security.Cryptography;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine.SocialPlatforms;
using Assets.Scripts.General;
using Assets.SimpleZip;
using UnityEngine.UI;

public class GameStateScript : MonoBehaviour
{
	public static int MaxCoinsForSuggestion = 50;
	public static TimeSpan TIME_POPUP_ANIMATION_SHOW_LETTER_STUCK = new TimeSpan(0, 0, 30);
	public static int TIME_STUCK_IN_SECONDS = 10;

	public static int N_LEVELS_ASK_RATE = 20;
	/// <summary>
	/// Sentinel for NLevelsFromAskingRating: once the counter holds this value, NextLevel stops
	/// counting levels toward the rating prompt.
	/// </summary>
	public static int N_RATE_DONE = -1;

	public static TimeSpan TIME_BETWEEN_NOTIFICATIONS = new TimeSpan(12, 0, 0);

	public static int MAX_COINS_FOR_REWARDED_VIDEO = 300;
	public static int MAX_REWARDED_VIDEOS_PER_DAY = 5;

	public static TimeSpan TIME_BETWEEN_INTERSTITIALS = new TimeSpan(0, 2, 0);
	public static TimeSpan TIME_BETWEEN_REWARDED_VIDEOS = new TimeSpan(0, 0, 0);

	/// <summary>
	/// Backing field for Instance. The first Awake sets it, and OnDestroy compares against it so
	/// that only this object saves state.
	/// </summary>
	private static GameStateScript instance;

	/// <summary>
	/// Keyed by each language's Name attribute from the translations XML. GetText looks it up with
	/// SystemLanguage.ToString(), so those names must match the enum names, such as "Italian".
	/// </summary>
	private Dictionary<string, TranslationLanguageEntity> TranslationLanguages = new Dictionary<string, TranslationLanguageEntity>();

	/// <summary>
	/// Keyed the same way from the levels asset. Holds each language's levels in order and its
	/// hidden-word dictionary, used for matches and for hidden-word checks.
	/// </summary>
	private Dictionary<string, GameLevelLanguageEntity> GameLevelLanguages = new Dictionary<string, GameLevelLanguageEntity>();

	/// <summary>
	/// Global state saved under the "Data" and "HC" keys. It holds the current language, coins,
	/// first-run flags and sign-in flag.
	/// </summary>
	public GameStateEntity GameState;
	/// <summary>
	/// State for the current language only, saved under keys suffixed with that language's name.
	/// ChangeCurrentLanguage swaps it.
	/// </summary>
	public GameStateByLanguageEntity GameStateByLanguage;

	public const int STARTING_COINS = 200;
	public const int FREE_COINS_EARNED_REWARDED_VIDEO = 25;

	public const int FREE_COINS_EARNED_DAILY = 25;

	public const int COST_SHOW_LETTER = 25;
	public const int MIN_COINS_SHOW_POPUP_ANIMATION_REWARDED_VIDEO = 25;

	public const int N_HIDDEN_WORDS_FOR_REWARD = 50;
	public const int FREE_COINS_EARNED_HIDDEN_WORDS = 25;

	public const int FREE_COINS_ACHIEVEMENT = 25;

	public static Vector3 ScaleToButtonPopup = new Vector3(1.1f, 1.1f, 1.1f);

	/// <summary>
	/// The language offsets are spaced three apart, so adding a difficulty from 0 to 2 gives each
	/// language and difficulty pair its own match variant, from 0 (English easy) to 14 (French
	/// hard); see GetGooglePlayVariant.
	/// </summary>
	public const uint GOOGLE_PLAY_VARIANT_ENGLISH = 0;
	public const uint GOOGLE_PLAY_VARIANT_ITALIAN = 3;
	public const uint GOOGLE_PLAY_VARIANT_GERMAN = 6;
	public const uint GOOGLE_PLAY_VARIANT_SPANISH = 9;
	public const uint GOOGLE_PLAY_VARIANT_FRENCH = 12;

	/// <summary>
	/// Difficulty values, also stored in GameStateByLanguage.LastDifficulty and in
	/// MatchStateEntity.Variant.
	/// </summary>
	public const uint GOOGLE_PLAY_VARIANT_EASY = 0;
	public const uint GOOGLE_PLAY_VARIANT_MEDIUM = 1;
	public const uint GOOGLE_PLAY_VARIANT_HARD = 2;

	public TextAsset TranslationsFile;

	public TextAsset GameLevelsFile;

	/// <summary>
	/// Set by TakeTurn when it finishes a match, so GetMatchResult can give the result right away
	/// even though the turn status is not yet complete. GetMatchResult clears it after the first
	/// evaluation.
	/// </summary>
	public bool MatchSecondTurn;

	/// <summary>
	/// The match currently played or shown. Parameterless helpers such as GetOpponentParticipantId,
	/// TakeTurn, LeaveMatch and UpdateMatchState act on it.
	/// </summary>
	public TurnBasedMatch oMatch;

	/// <summary>
	/// Invitation kept for the accept/decline popup that OnInvitationReceived opens.
	/// </summary>
	public Invitation oInvitation;

	/// <summary>
	/// AllMatchesDone and AllInvitationsDone are set by the two asynchronous loads started in
	/// RefreshListInvitationsMatches. CheckInvitationsMatchesDone polls them.
	/// </summary>
	public bool AllMatchesDone;

	public bool AllInvitationsDone;

	/// <summary>
	/// The time the latest refresh of invitations and matches started.
	/// </summary>
	public DateTime InvitationsMatchesDoneTime;

	public List<TurnBasedMatch> AllMatches = new List<TurnBasedMatch>();

	public List<Invitation> AllInvitations = new List<Invitation>();

	/// <summary>
	/// Hidden words of the current match, each mapped to false when the turn starts.
	/// </summary>
	public Dictionary<string, bool> MatchHiddenWords { get; internal set; }

	public Dictionary<string, bool> MatchFoundHiddenWords { get; internal set; }

	/// <summary>
	/// Non-hidden words of the match, in MatchStateEntity order. MatchWordStates is built parallel
	/// to this list.
	/// </summary>
	public List<string> MatchWords { get; internal set; }

	public List<string> MatchFoundWords { get; internal set; }

	/// <summary>
	/// NLevel of the level that GetRandomLevelForChallenge picked for a new match.
	/// </summary>
	public int MatchLevelIndex { get; internal set; }

	/// <summary>
	/// Shared match payload: participants, words and a found flag per participant. TakeTurn
	/// compresses it into the match data, and GetMatchState decodes it.
	/// </summary>
	private MatchStateEntity oMatchState;

	/// <summary>
	/// One state per non-hidden match word, indexed like MatchWords. At the start of a turn every
	/// letter is hidden and no word is guessed.
	/// </summary>
	public LevelWordState[] MatchWordStates;

    /// <summary>
    /// Scores the current match with its state; the overload explains how the result and the
    /// difficulty streak are worked out.
    /// </summary>
    public WinnerEnum GetMatchResult(out int yourWordsCount, out int yourPoints, out int opponentWordsCount, out int opponentPoints)
    {
        return this.GetMatchResult(this.oMatch, this.oMatchState, out yourWordsCount, out yourPoints, out opponentWordsCount, out opponentPoints);
    }

    /// <summary>
    /// Returns Pending unless two conditions hold: the opponent is present in the match state, and
    /// the match is complete or active with either a complete turn status or MatchSecondTurn set.
    /// Points come from CalculatePointsMatchState. For automatched games it also updates a win/loss
    /// streak once per match id, and moves LastDifficulty one step after three wins or three losses
    /// in a row.
    /// </summary>
    public WinnerEnum GetMatchResult(TurnBasedMatch match, MatchStateEntity matchState, out int yourWordsCount, out int yourPoints, out int opponentWordsCount, out int opponentPoints)
    {
        WinnerEnum result = WinnerEnum.Pending;
        string currentParticipantId = Instance.GetCurrentParticipantId(match);
        string opponentParticipantId = Instance.GetOpponentParticipantId(match);
        yourPoints = Instance.CalculatePointsMatchState(matchState, currentParticipantId, out yourWordsCount);
        // -1 means no opponent score exists yet, for example while the second participant slot is
        // still empty or there is no opponent in the match.
        opponentPoints = -1;
        opponentWordsCount = -1;
        if (!string.IsNullOrEmpty(opponentParticipantId))
        {
            // The opponent can be in the match without being written into ParticipantIds yet,
            // because UpdateMatchState fills slot 1 on the second turn. The opponent's score is
            // computed only once the id is present.
            int participantIdIndex = this.GetParticipantIdIndex(matchState, opponentParticipantId);
            if (participantIdIndex != -1)
            {
                opponentPoints = Instance.CalculatePointsMatchState(matchState, opponentParticipantId, out opponentWordsCount);
                if ((match.Status == TurnBasedMatch.MatchStatus.Complete || match.Status == TurnBasedMatch.MatchStatus.Active) && (match.TurnStatus == TurnBasedMatch.MatchTurnStatus.Complete || this.MatchSecondTurn))
                {
                    // Cleared here so the forced result applies only to the first evaluation after
                    // TakeTurn finished the match.
                    this.MatchSecondTurn = false;
                    if (yourPoints == opponentPoints)
                    {
                        result = WinnerEnum.Tie;
                    }
                    else if (yourPoints > opponentPoints)
                    {
                        result = WinnerEnum.You;
                    }
                    else
                    {
                        result = WinnerEnum.Opponent;
                    }
                    // MatchIDsCounted makes each match count toward the streak only once, however
                    // often the result is shown. Matches whose state has Automatch false never
                    // count.
                    if (!this.GameStateByLanguage.MatchIDsCounted.Contains(match.MatchId) && matchState.Automatch)
                    {
                        this.GameStateByLanguage.MatchIDsCounted.Add(match.MatchId);
                        // The streak is positive for wins in a row and negative for losses in a
                        // row. A win after losses restarts it at 1, a loss after wins restarts it
                        // at -1, and a tie resets it to 0. Example: -2, win gives 1, win gives 2,
                        // win gives 3, which moves Easy to Medium and resets the streak to 0.
                        if (result == WinnerEnum.Tie)
                        {
                            this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow = 0;
                        }
                        else if (result == WinnerEnum.You)
                        {
                            if (this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow >= 0)
                            {
                                this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow++;
                            }
                            else
                            {
                                this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow = 1;
                            }
                        }
                        else if (this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow <= 0)
                        {
                            this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow--;
                        }
                        else
                        {
                            this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow = -1;
                        }
                        // At +3 the difficulty steps up one level and at -3 it steps down one.
                        // Hard stays Hard and Easy stays Easy, but the streak is reset to 0 in
                        // both cases.
                        if (this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow == 3)
                        {
                            if (this.GameStateByLanguage.LastDifficulty == GOOGLE_PLAY_VARIANT_EASY)
                            {
                                this.GameStateByLanguage.LastDifficulty = (int)GOOGLE_PLAY_VARIANT_MEDIUM;
                            }
                            else if (this.GameStateByLanguage.LastDifficulty == GOOGLE_PLAY_VARIANT_MEDIUM)
                            {
                                this.GameStateByLanguage.LastDifficulty = (int)GOOGLE_PLAY_VARIANT_HARD;
                            }
                            this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow = 0;
                        }
                        else if (this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow == -3)
                        {
                            if (this.GameStateByLanguage.LastDifficulty == GOOGLE_PLAY_VARIANT_MEDIUM)
                            {
                                this.GameStateByLanguage.LastDifficulty = (int)GOOGLE_PLAY_VARIANT_EASY;
                            }
                            else if (this.GameStateByLanguage.LastDifficulty == GOOGLE_PLAY_VARIANT_HARD)
                            {
                                this.GameStateByLanguage.LastDifficulty = (int)GOOGLE_PLAY_VARIANT_MEDIUM;
                            }
                            this.GameStateByLanguage.LastDifficultyCountWinsLosesInRow = 0;
                        }
                        // Saved under the current language's key, so difficulty and streak are
                        // tracked per language.
                        this.SaveGameStateByLanguage();
                        Debug.LogFormat("MatchId {0}, LastDifficulty : {1}, LastDifficultyCountWinsLosesInRow : {2}", match.MatchId, GetDifficultyText(GameStateByLanguage.LastDifficulty), GameStateByLanguage.LastDifficultyCountWinsLosesInRow);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Requests Cancel, with no callback, for each listed match that is cancelled, complete,
    /// deleted or expired. The list is reloaded one second later through Invoke by name, so the
    /// string must keep matching the method RefreshListInvitationsMatches.
    /// </summary>
    public void ClearCompletedMatches()
    {
        foreach(TurnBasedMatch match in AllMatches)
        {
            if(match.Status == TurnBasedMatch.MatchStatus.Cancelled
               || match.Status == TurnBasedMatch.MatchStatus.Complete
               || match.Status == TurnBasedMatch.MatchStatus.Deleted
               || match.Status == TurnBasedMatch.MatchStatus.Expired)
            {
                PlayGamesPlatform.Instance.TurnBased.Cancel(match, null);
            }
        }
        this.Invoke("RefreshListInvitationsMatches", 1.0f);
    }

    /// <summary>
    /// Label for analytics and logs. Any value outside 0 to 2 gives an empty string.
    /// </summary>
    private string GetDifficultyText(int difficulty)
    {
        string ret = string.Empty;
        switch ((uint)difficulty)
        {
            case GOOGLE_PLAY_VARIANT_EASY:
                ret = "Easy";
                break;
            case GOOGLE_PLAY_VARIANT_MEDIUM:
                ret = "Medium";
                break;
            case GOOGLE_PLAY_VARIANT_HARD:
                ret = "Hard";
                break;
        }
        return ret;
    }

    /// <summary>
    /// Adds CalculatePointsWord for each word whose Found flag is set at this participant's index,
    /// and counts those words. A participant missing from ParticipantIds scores 0 with 0 words.
    /// Hidden words score the same as regular ones.
    /// </summary>
    public int CalculatePointsMatchState(MatchStateEntity matchState, string participantId, out int wordsCount)
    {
        int points = 0;
        wordsCount = 0;
        int pIndex = this.GetParticipantIdIndex(matchState, participantId);
        if (pIndex != -1)
        {
            foreach (MatchWordEntity mw in matchState.Words)
            {
                if (mw.Found[pIndex])
                {
                    points += this.CalculatePointsWord(mw.Word);
                    wordsCount++;
                }
            }
        }
        return points;
    }

    /// <summary>
    /// Returns -1 when the id is absent. The index also selects the slot in each
    /// MatchWordEntity.Found array.
    /// </summary>
    public int GetParticipantIdIndex(MatchStateEntity matchState, string participantId)
    {
        return Array.IndexOf(matchState.ParticipantIds, participantId);
    }

    /// <summary>
    /// Word length times 5.5, truncated. A 3-letter word gives 16 (from 16.5), 4 letters give 22,
    /// and 5 letters give 27 (from 27.5).
    /// </summary>
    public int CalculatePointsWord(string word)
    {
        return (int)(word.Length * 5 * 1.1f);
    }

    /// <summary>
    /// Returns -1 when no whole day has passed between LastDailyRewardDate (stored as ticks) and
    /// today's midnight. Otherwise it returns LastDailyRewardDay plus one, however many days have
    /// passed. Days is truncated, so a reward taken yesterday at noon gives 0 days, and the reward
    /// becomes available tomorrow.
    /// </summary>
    public int GetDailyRewardDay()
    {
        int ret = -1;
        int days = (DateTime.Today.Subtract(new DateTime(this.GameState.LastDailyRewardDate)).Days);
        if (days > 0)
        {
            ret = this.GameState.LastDailyRewardDay + 1;
        }
        return ret;
    }

    /// <summary>
    /// Wraps saved JSON before hashing. UTF-8 keeps non-ASCII text intact, and the Base64 output is
    /// plain ASCII for the hash.
    /// </summary>
    private string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    /// <summary>
    /// Convert.FromBase64String throws FormatException on text that is not valid Base64.
    /// </summary>
    private string Base64Decode(string base64EncodedData)
    {
        var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    /// <summary>
    /// Deletes every PlayerPrefs key, including each language's progress, and replaces both states
    /// in memory with defaults. The defaults are not written until a later save.
    /// </summary>
    public void ResetGameStates()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        this.GameStateByLanguage = new GameStateByLanguageEntity();
        this.GameState = new GameStateEntity();
    }

    /// <summary>
    /// Serializes the state to JSON, Base64-encodes it and stores the MD5 of the encoded text
    /// beside it. LoadGameState recomputes that hash to decide whether the stored data is used.
    /// </summary>
    public void SaveGameState()
    {
        string json = JsonUtility.ToJson(this.GameState);
        string data = Base64Encode(json);
        string hash = CalculateMD5Hash(data);
        PlayerPrefs.SetString("Data", data);
        PlayerPrefs.SetString("HC", hash);
        PlayerPrefs.Save();       
    }

    /// <summary>
    /// Uses the same scheme as SaveGameState, keyed by the current language.
    /// GameState.CurrentLanguage must therefore name the language this state belongs to at the
    /// moment of the call.
    /// </summary>
    public void SaveGameStateByLanguage()
    {
        string json = JsonUtility.ToJson(this.GameStateByLanguage);
        string data = Base64Encode(json);
        string hash = CalculateMD5Hash(data);
        PlayerPrefs.SetString("Data_" + this.GameState.CurrentLanguage.ToString(), data);
        PlayerPrefs.SetString("HC_" + this.GameState.CurrentLanguage.ToString(), hash);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Hashes the ASCII bytes of the input and returns 32 uppercase hex characters, two per hash
    /// byte. The inputs here are Base64 strings, which are entirely ASCII.
    /// </summary>
    public string CalculateMD5Hash(string input)
    {
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// When nothing has been saved, the stored hash is empty and the 32-character computed hash
    /// cannot match it. First launch and any hash mismatch therefore both fall through to a fresh
    /// state.
    /// </summary>
    public void LoadGameState()
    {
        string data = PlayerPrefs.GetString("Data", string.Empty);
        string hash = PlayerPrefs.GetString("HC", string.Empty);
        string calcHash = CalculateMD5Hash(data);
        if (calcHash == hash)
        {
            string json = Base64Decode(data);
            this.GameState = (GameStateEntity)JsonUtility.FromJson(json, typeof(GameStateEntity));
        }
        else
        {
            this.GameState = null;
        }

        // Covers both a hash mismatch and a null result from JsonUtility. The fresh state takes
        // the device language and is saved at once.
        if (this.GameState == null)
        {
            this.GameState = new GameStateEntity();
			this.GameState.CurrentLanguage = this.GetSystemLanguage();
			this.SaveGameState();
            Debug.Log("Reset Game State");
        }
    }

	/// <summary>
	/// Maps the device language to one of the five supported languages, with English as the
	/// default.
	/// </summary>
	private SystemLanguage GetSystemLanguage()
	{
		if (Application.systemLanguage == SystemLanguage.Italian)
		{
			return SystemLanguage.Italian;
		}
		else if (Application.systemLanguage == SystemLanguage.German)
		{
			return SystemLanguage.German;
		}
		else if (Application.systemLanguage == SystemLanguage.French)
		{
			return SystemLanguage.French;
		}
		else if (Application.systemLanguage == SystemLanguage.Spanish)
		{
			return SystemLanguage.Spanish;
		}
		return SystemLanguage.English;
	}

    /// <summary>
    /// Needs GameState and the parsed levels: the PlayerPrefs key comes from
    /// GameState.CurrentLanguage, and the consistency check reads the current level. A missing or
    /// mismatched record gives a new state. Word states that don't fit the current level are
    /// rebuilt by InitializeLevel.
    /// </summary>
    public void LoadGameStateByLanguage()
    {
        string data = PlayerPrefs.GetString("Data_" + this.GameState.CurrentLanguage.ToString(), string.Empty);
        string hash = PlayerPrefs.GetString("HC_" + this.GameState.CurrentLanguage.ToString(), string.Empty);
        string calcHash = CalculateMD5Hash(data);
        if (calcHash == hash)
        {
            string json = Base64Decode(data);
            this.GameStateByLanguage = (GameStateByLanguageEntity)JsonUtility.FromJson(json, typeof(GameStateByLanguageEntity));
        }
        else
        {
            this.GameStateByLanguage = null;
        }
        if (this.GameStateByLanguage == null)
        {
            this.GameStateByLanguage = new GameStateByLanguageEntity();
        }
        if (AreWordStatesNullOrInconsistent(this.GameStateByLanguage.WordStates))
        {
            this.InitializeLevel(true);
        }
        // Only while progress in this language is at the first level, the Android launch intent is
        // checked for "hc" and "data" extras. "data" carries a Base64 record of
        // language|levelIndex|coins. If its MD5 equals "hc", the language, level and coins are
        // taken from it, the level is set up and both states are saved.
        if (this.GameStateByLanguage.CurrentLevelIndex == 0)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
            if (intent.Call<bool>("hasExtra", "hc") && intent.Call<bool>("hasExtra", "data"))
            {
                AndroidJavaObject bundle = intent.Call<AndroidJavaObject>("getExtras");
                string strHc = bundle.Call<string>("getString", "hc");
                string encData = bundle.Call<string>("getString", "data");
                string strData = this.Base64Decode(encData);
                if (!string.IsNullOrEmpty(strData))
                {
                    // The hash covers the Base64 text, not the decoded record, the same as the
                    // saved-state check.
                    string strHashed = this.CalculateMD5Hash(encData);
                    if (strHashed == strHc)
                    {
                        string[] sp = strData.Split('|');
                        // A record with any other number of fields is ignored. A non-numeric level
                        // or coins field makes Convert.ToInt32 throw.
                        if (sp.Length == 3)
                        {
                            Debug.Log("From Instant Game");
                            this.GameState.CurrentLanguage = this.GetSystemLanguageByName(sp[0]);
                            this.GameStateByLanguage.CurrentLevelIndex = Convert.ToInt32(sp[1]);
                            this.GameState.CurrentCoins = Convert.ToInt32(sp[2]);
                            this.InitializeLevel(true);
                            this.SaveGameState();
                            this.SaveGameStateByLanguage();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unknown names fall back to English, as in GetSystemLanguage.
    /// </summary>
    private SystemLanguage GetSystemLanguageByName(string text)
    {
        switch (text)
        {
            case "Italian":
                return SystemLanguage.Italian;
            case "German":
                return SystemLanguage.German;
            case "French":
                return SystemLanguage.French;
            case "Spanish":
                return SystemLanguage.Spanish;
            case "English":
                return SystemLanguage.English;
        }
        return SystemLanguage.English;
    }

    /// <summary>
    /// Replaces both states with fresh ones for the given language. It marks the level words as
    /// found in level order until wordsCount - 1 words are added, and sets the current level to the
    /// one holding the last added word (its NLevel - 1). Example: wordsCount 10 marks nine words.
    /// With wordsCount 1 or less the count never matches, so every word is added and the level
    /// stays at index 0.
    /// </summary>
    private void TestAchievement(SystemLanguage language, int wordsCount)
    {
        this.GameState = new GameStateEntity();
        this.GameState.FirstTimeShowHelpDone = true;
        this.GameStateByLanguage = new GameStateByLanguageEntity();
        this.GameState.CurrentLanguage = language;
        GameLevelLanguageEntity gameLevelsData = this.GameLevelLanguages[language.ToString()];
        int count = 0;
        foreach (var item in gameLevelsData.GameLevels)
        {
            foreach (var word in item.Words)
            {
                GameStateByLanguage.WordFoundStates.Add(word);
                count++;
                if (count == wordsCount - 1)
                {
                    this.GameStateByLanguage.CurrentLevelIndex = item.NLevel - 1;
                    break;
                }
            }
            if (count == wordsCount - 1)
            {
                break;
            }
        }
        this.SaveGameState();
        this.SaveGameStateByLanguage();
    }

    /// <summary>
    /// Returns true when the saved word states are missing or empty, differ in length from the
    /// current level's word list, or hold a word that is not in that level. Once every level is
    /// completed there is no current level to compare against, so it returns false.
    /// </summary>
    private bool AreWordStatesNullOrInconsistent(LevelWordState[] wordStates)
    {
        if (!this.AllLevelCompleted())
        {
            if (wordStates != null && wordStates.Length > 0)
            {
                string[] words = this.GetCurrentLevel().Words;
                if (wordStates.Length == words.Length)
                {
                    foreach (LevelWordState wordState in wordStates)
                    {
                        if (!words.Contains(wordState.Word))
                        {
                            return true;
                        }
                    }

                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Days 1 to 7 pay a rising amount. Any other day, including 8 and above, pays
    /// FREE_COINS_EARNED_DAILY.
    /// </summary>
    public int GetEarnedCoinsDailyReward(int dailyRewardDay)
    {
        int earnedCoins = 0;
        switch (dailyRewardDay)
        {
            case 1: earnedCoins = 15; break;
            case 2: earnedCoins = 20; break;
            case 3: earnedCoins = 25; break;
            case 4: earnedCoins = 35; break;
            case 5: earnedCoins = 40; break;
            case 6: earnedCoins = 45; break;
            case 7: earnedCoins = 100; break;
            default: earnedCoins = FREE_COINS_EARNED_DAILY; break;
        }
        return earnedCoins;
    }

	/// <summary>
	/// The old language's state is saved under its own key before CurrentLanguage changes; saving
	/// after the change would write it under the new language's key. LoadGameStateByLanguage then
	/// reads or creates the new language's state.
	/// </summary>
	public void ChangeCurrentLanguage(SystemLanguage language)
	{
		this.SaveGameStateByLanguage();
		this.GameState.CurrentLanguage = language;
		this.LoadGameStateByLanguage();
	}

	/// <summary>
	/// Null until the first Awake runs.
	/// </summary>
	public static GameStateScript Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// The first instance becomes the singleton, survives scene loads and loads state in a fixed
	/// order. GameState comes first because the per-language keys use its language; translations
	/// and levels come next because LoadGameStateByLanguage needs them to check word states. Any
	/// later copy destroys itself and returns early, so Play Games is set up only once.
	/// </summary>
	private void Awake()
	{
        if (instance == null)
		{
			instance = this;
            DontDestroyOnLoad(gameObject);
            LoadGameState();
            LoadTranslations();
            LoadGameLevels();
            LoadGameStateByLanguage();
            GameStateScript.Instance.ReportFirstLaunchIfNeeded();
		}
		else
		{
			Destroy(gameObject);
			return;
		}

        // Registers the invitation and match callbacks before activation. It then polls the
        // sign-in state every half second, starting after one second.
        if (UtilityScript.IsPlayServicesAvailable())
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .WithInvitationDelegate(OnInvitationReceived)
            .WithMatchDelegate(OnGotMatch)
            .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            this.InvokeRepeating("CheckGooglePlayGamesAutologinChanged", 1.0f, 0.5f);
        }

	}

    /// <summary>
    /// Signs in only if the last known state was signed in. The callback stores the outcome, so a
    /// failed sign-in turns autologin off until a later sign-in succeeds.
    /// </summary>
    public void AutologinToGooglePlayGames()
    {
        if (this.GameState.GooglePlayGamesAutologin)
        {
            OpenPleaseWait();
            Social.localUser.Authenticate(success =>
            {
                this.GameState.GooglePlayGamesAutologin = success;
                this.SaveGameState();
                ClosePleaseWait();
                if(success)
                {
                    CheckMissingUnlockedAchievements();
                }
                
            });
        }
    }

    /// <summary>
    /// Reports 100% progress for each locally recorded achievement id that the loaded list shows as
    /// not completed. Empty ids, and ids that are not in the list, are skipped.
    /// </summary>
    private void CheckMissingUnlockedAchievements()
    {
        Social.LoadAchievements(achievements =>
        {
            if(achievements != null)
            {
                foreach(string ad in GameStateScript.Instance.GameState.AchievementsDone)
                {
                    if(!string.IsNullOrEmpty(ad))
                    {
                        IAchievement achievement = achievements.FirstOrDefault(x => x.id == ad);
                        if(achievement != null && !achievement.completed)
                        {
                            Social.ReportProgress(achievement.id, 100.0f , (bool success) =>
                            {
                                Debug.LogFormat("Missing Achievement Unlocked : {0}", achievement.id);
                                AnalyticsWrapper.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Warning, string.Format("Missing Achievement Unlocked : {0}", achievement.id), false);
                            });
                        }
                    }
                }
            }
        });
    }

    private void Start()
    {
    }

    /// <summary>
    /// Keeps GooglePlayGamesAutologin in step with sign-ins and sign-outs made outside
    /// AutologinToGooglePlayGames. It saves only when the value changes.
    /// </summary>
    private void CheckGooglePlayGamesAutologinChanged()
    {
        if(Social.localUser.authenticated != GameStateScript.Instance.GameState.GooglePlayGamesAutologin)
        {
            GameStateScript.Instance.GameState.GooglePlayGamesAutologin = Social.localUser.authenticated;
            GameStateScript.Instance.SaveGameState();
            Debug.LogFormat("Saved GooglePlayGamesAutologin to {0}",GameStateScript.Instance.GameState.GooglePlayGamesAutologin);
        }
    }

    /// <summary>
    /// Registered as the match delegate. With auto-launch the match is opened directly; otherwise
    /// only the lists are refreshed.
    /// </summary>
    private void OnGotMatch(TurnBasedMatch match, bool shouldAutoLaunch)
    {
        if (shouldAutoLaunch)
        {
            this.OnMatchStarted(true, match);
        }
        else
        {
            this.RefreshListInvitationsMatches();
        }
    }

    /// <summary>
    /// The accepted match arrives through OnMatchStarted.
    /// </summary>
    public void AcceptInvitation(Invitation invitation)
    {
        PlayGamesPlatform.Instance.TurnBased.AcceptInvitation(invitation.InvitationId, OnMatchStarted);
    }

    public void DeclineInvitation(Invitation invitation)
    {
        PlayGamesPlatform.Instance.TurnBased.DeclineInvitation(invitation.InvitationId);
    }

    /// <summary>
    /// Without auto-accept, the lists are refreshed and, only when the scene's controller is a
    /// MainController or MatchesController, the invitation is kept in oInvitation and the
    /// accept/decline popup opens.
    /// </summary>
    private void OnInvitationReceived(Invitation invitation, bool shouldAutoAccept)
    {
        if (shouldAutoAccept)
        {
            this.AcceptInvitation(invitation);
        }
        else
        {
            this.RefreshListInvitationsMatches();
            BaseController controller = GameObject.Find("Controller").GetComponent<BaseController>();
            if (controller != null)
            {
				bool isValidScene = controller is MainController || controller is MatchesController;
                if (isValidScene)
                {
                    GameStateScript.Instance.oInvitation = invitation;
                    controller.OpenAcceptDeclineInvitationPopup();
                }
            }
        }
    }

    /// <summary>
    /// The new match from the rematch arrives through OnMatchStarted.
    /// </summary>
    public void Rematch()
    {
        PlayGamesPlatform.Instance.TurnBased.Rematch(oMatch, OnMatchStarted);
    }

    /// <summary>
    /// Leaves during this player's turn and passes the opponent as the next participant. The lists
    /// are reloaded whether or not the call succeeded.
    /// </summary>
    public void LeaveMatch()
    {
        if (oMatch != null)
        {
            string participantId = this.GetOpponentParticipantId(this.oMatch);
            PlayGamesPlatform.Instance.TurnBased.LeaveDuringTurn(oMatch, participantId, (bool success) =>
            {
                if (success)
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.LeaveDuringTurn => Success");
                }
                else
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.LeaveDuringTurn => Error");
                }

                this.RefreshListInvitationsMatches();
            });
        }
    }

    /// <summary>
    /// Sends the compressed oMatchState. A match with no data yet is on its first turn, so the turn
    /// is passed on. A match that already has data is on its second turn, so it is finished with
    /// results.
    /// </summary>
    public void TakeTurn()
    {
        byte[] data = this.GetDataFromMatchState(this.oMatchState);
        string pendingParticipantId = null;

        // While automatch slots are still open, the pending participant stays null. Once the
        // opponent is known, the turn passes to them.
        if (this.oMatch.AvailableAutomatchSlots == 0)
        {
            pendingParticipantId = this.GetOpponentParticipantId(this.oMatch);
        }
        if (oMatch.Data == null)
        {
            PlayGamesPlatform.Instance.TurnBased.TakeTurn(oMatch, data, pendingParticipantId, (bool success2) =>
            {
                if (success2)
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.TakeTurn => Success");
                }
                else
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.TakeTurn => Error");
                }
            });
            this.MatchSecondTurn = false;
        }
        else
        {
            // Each placement comes from GetWinnerPIndex. The winner gets Win and place 1 and the
            // loser gets Loss and place 2; on a tie (-1) both get Tie and place 1.
            int winnerIndex = this.GetWinnerPIndex(oMatch, oMatchState);
            MatchOutcome outcome = new MatchOutcome();
            foreach (Participant participant in oMatch.Participants)
            {
                int participantIndex = GetParticipantIdIndex(oMatchState, participant.ParticipantId);
                MatchOutcome.ParticipantResult pRes = MatchOutcome.ParticipantResult.Tie;
                uint placement = 1;
                if (winnerIndex != -1)
                {
                    if (winnerIndex == participantIndex)
                    {
                        pRes = MatchOutcome.ParticipantResult.Win;
                        placement = 1;
                    }
                    else
                    {
                        pRes = MatchOutcome.ParticipantResult.Loss;
                        placement = 2;
                    }
                }
                else
                {
                    placement = 1;
                }
                outcome.SetParticipantResult(participant.ParticipantId, pRes, placement);
            }
            PlayGamesPlatform.Instance.TurnBased.Finish(oMatch, data, outcome, (bool success) =>
            {
                if (success)
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.Finish => Success");
                    // A successful Finish completes the match, so CheckAcknowledgeFinished can
                    // record and acknowledge it.
                    this.CheckAcknowledgeFinished(this.oMatch);
                }
                else
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.Finish => Error");
                }
            });
            // Set right away, before Finish reports back, so GetMatchResult can compute the result
            // for this match at once.
            this.MatchSecondTurn = true;
        }
    }

    /// <summary>
    /// Returns the ParticipantIds index of the top scorer, or -1 on a tie. Example with two
    /// participants: scores 30 and 40 give the second participant's index, while 30 and 30 reset
    /// the result to -1. A participant missing from ParticipantIds scores 0, and if that
    /// participant leads the returned index is -1.
    /// </summary>
    public int GetWinnerPIndex(TurnBasedMatch match, MatchStateEntity matchState)
    {
        int winnerPIndex = -1;
        int maxPoints = -1;
        foreach (Participant participant in match.Participants)
        {
            int wordsCount;
            int pPoints = this.CalculatePointsMatchState(matchState, participant.ParticipantId, out wordsCount);
            if (maxPoints == -1)
            {
                maxPoints = pPoints;
                winnerPIndex = GetParticipantIdIndex(matchState, participant.ParticipantId);
            }
            else if (pPoints > maxPoints)
            {
                maxPoints = pPoints;
                winnerPIndex = GetParticipantIdIndex(matchState, participant.ParticipantId);
            }
            else if (pPoints == maxPoints)
            {
                maxPoints = -1;
                winnerPIndex = -1;
            }
        }
        return winnerPIndex;
    }

    /// <summary>
    /// Resets the per-turn word collections, then builds a new match state on the first turn or
    /// decodes the existing one. Regular and hidden words are split so that only regular words get
    /// MatchWordStates. The match scene is then loaded.
    /// </summary>
    public void StartPlayTurn()
    {
        this.MatchWords = new List<string>();
        this.MatchFoundWords = new List<string>();
        this.MatchHiddenWords = new Dictionary<string, bool>();
        this.MatchFoundHiddenWords = new Dictionary<string, bool>();
        if (oMatch.Data == null)
        {
            List<string> participantIds = this.oMatch.Participants.Select(x => x.ParticipantId).ToList();
            List<string> displayNames = this.oMatch.Participants.Select(x => x.DisplayName).ToList();
            // With only this player in the match, as when automatch is still waiting, an empty
            // second slot keeps ParticipantIds and DisplayNames at two entries, matching the
            // two-element Found arrays. UpdateMatchState fills that slot later.
            if (participantIds.Count == 1)
            {
                participantIds.Add(string.Empty);
                displayNames.Add(string.Empty);
            }
            // Automatch is recorded as true while automatch slots are open, which is what lets
            // GetMatchResult count the match toward the difficulty streak.
            this.oMatchState = this.GetRandomLevelForChallenge(this.oMatch.MatchId, (this.oMatch.AvailableAutomatchSlots != 0), participantIds.ToArray(), displayNames.ToArray());
        }
        else
        {
            Debug.Log("Start Turn Existing Match");
            this.oMatchState = this.GetMatchState(oMatch);
        }
        // Hidden words start as unfound. The found sets filled during play are what
        // UpdateMatchState reads.
        foreach (MatchWordEntity mw in oMatchState.Words)
        {
            if (mw.HiddenWord)
            {
                this.MatchHiddenWords.Add(mw.Word, false);
            }
            else
            {
                this.MatchWords.Add(mw.Word);
            }
        }

        this.MatchWordStates = new LevelWordState[this.MatchWords.Count];

        for (int i = 0; i < this.MatchWordStates.Length; i++)
        {
            this.MatchWordStates[i] = new LevelWordState();
            LevelWordState wordState = this.MatchWordStates[i];
            wordState.Word = this.MatchWords[i];
            wordState.Guessed = false;
            wordState.RewardCoins = 0;
            string word = this.MatchWords[i];
            wordState.LetterStates = new bool[word.Length];
            for (int j = 0; j < wordState.LetterStates.Length; j++)
            {
                wordState.LetterStates[j] = false;
            }
        }

        SceneManager.LoadScene("GameScreenMatch");
        ClosePleaseWait();
        AnalyticsWrapper.NewDesignEvent(string.Format("General:StartPlayTurn:{0}:{1}:{2}", this.GameState.CurrentLanguage.ToString(), this.GetDifficultyText(this.GameStateByLanguage.LastDifficulty), this.oMatchState.NLevel));
    }

    /// <summary>
    /// Serialized to JSON and then compressed with Zip; GetMatchState reverses both steps.
    /// </summary>
    private byte[] GetDataFromMatchState(MatchStateEntity ms)
    {
        string json = JsonUtility.ToJson(ms);
        byte[] data = Zip.Compress(json);
        return data;
    }

    public MatchStateEntity GetMatchState(TurnBasedMatch match)
    {
        string json = Zip.Decompress(match.Data);
        return JsonUtility.FromJson<MatchStateEntity>(json);
    }

    /// <summary>
    /// Creates a match with exactly one opponent. The variant is built by GetGooglePlayVariant from
    /// the current language and LastDifficulty.
    /// </summary>
    public void CreateQuickMatch()
    {
        PlayGamesPlatform.Instance.TurnBased.CreateQuickMatch(1, 1, this.GetGooglePlayVariant(), OnMatchStarted);
        AnalyticsWrapper.NewDesignEvent(string.Format("General:CreateQuickMatch:{0}:{1}", this.GameState.CurrentLanguage.ToString(), this.GetDifficultyText(this.GameStateByLanguage.LastDifficulty)));
    }

    public void CreateWithInvitationScreen()
    {
        PlayGamesPlatform.Instance.TurnBased.CreateWithInvitationScreen(1, 1, this.GetGooglePlayVariant(), OnMatchStarted);
        AnalyticsWrapper.NewDesignEvent(string.Format("General:CreateWithInvitationScreen:{0}:{1}", this.GameState.CurrentLanguage.ToString(), this.GetDifficultyText(this.GameStateByLanguage.LastDifficulty)));
    }

    public void AcceptFromInbox()
    {
        PlayGamesPlatform.Instance.TurnBased.AcceptFromInbox(OnMatchStarted);
    }

    /// <summary>
    /// On the second turn, the joining player's id and name go into the empty slot 1. Then each
    /// word found this turn, regular or hidden, gets its Found flag set at this player's index.
    /// These flags reach the service only when TakeTurn serializes oMatchState.
    /// </summary>
    public void UpdateMatchState()
    {
        string participantId = this.GetCurrentParticipantId(this.oMatch);
        string displayName = this.GetCurrentDisplayName(this.oMatch);
        if (this.oMatchState.ParticipantIds[1] == string.Empty && oMatch.Data != null)
        {
            this.oMatchState.ParticipantIds[1] = participantId;
            this.oMatchState.DisplayNames[1] = displayName;
        }
        int pIndex = GetParticipantIdIndex(this.oMatchState, participantId);

        foreach (MatchWordEntity mw in this.oMatchState.Words)
        {
            if (this.MatchFoundWords.Contains(mw.Word) || this.MatchFoundHiddenWords.ContainsKey(mw.Word))
            {
                mw.Found[pIndex] = true;
            }
        }
    }

    public MatchStateEntity GetCurrentMatchState()
    {
        return this.oMatchState;
    }

    public TurnBasedMatch GetCurrentMatch()
    {
        return this.oMatch;
    }

    /// <summary>
    /// The id is recorded and saved before the acknowledgment is sent, so each completed match is
    /// acknowledged at most once per saved state, even if the call fails.
    /// </summary>
    public void CheckAcknowledgeFinished(TurnBasedMatch match)
    {
        if (match.Status == TurnBasedMatch.MatchStatus.Complete && !this.GameState.AcknowledgeFinishedMatchIDs.Contains(match.MatchId))
        {
            this.GameState.AcknowledgeFinishedMatchIDs.Add(match.MatchId);
            this.SaveGameState();
            PlayGamesPlatform.Instance.TurnBased.AcknowledgeFinished(match, (bool success) =>
            {
                if (success)
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.AcknowledgeFinished => Success");
                }
                else
                {
                    Debug.Log("PlayGamesPlatform.Instance.TurnBased.AcknowledgeFinished => Error");
                }
            });
        }
    }

    /// <summary>
    /// Starts both asynchronous loads and begins polling for them after one second. The lists are
    /// replaced wholesale, and each loaded match is checked for acknowledgment.
    /// </summary>
    public void RefreshListInvitationsMatches()
    {
        this.AllMatchesDone = false;
        this.AllInvitationsDone = false;
        this.InvitationsMatchesDoneTime = DateTime.Now;
        PlayGamesPlatform.Instance.TurnBased.GetAllInvitations((Invitation[] invites) =>
        {
            GameStateScript.Instance.AllInvitations = new List<Invitation>(invites);
            this.AllInvitationsDone = true;
        });
        PlayGamesPlatform.Instance.TurnBased.GetAllMatches((TurnBasedMatch[] matches) =>
        {
            GameStateScript.Instance.AllMatches = new List<TurnBasedMatch>(matches);
            this.AllMatchesDone = true;
            foreach (TurnBasedMatch match in matches)
            {
                this.CheckAcknowledgeFinished(match);
            }
        });

        this.Invoke("CheckInvitationsMatchesDone", 1.0f);
    }

    /// <summary>
    /// Finds the scene object named Controller. This popup helper and ClosePleaseWait act only when
    /// it carries a BaseController.
    /// </summary>
    private static void OpenPleaseWait()
    {
        BaseController controller = GameObject.Find("Controller").GetComponent<BaseController>();
        if (controller != null)
        {
            controller.OpenPleaseWait();
        }
    }

    private static void ClosePleaseWait()
    {
        BaseController controller = GameObject.Find("Controller").GetComponent<BaseController>();
        if (controller != null)
        {
            controller.ClosePleaseWait();
        }
    }

    /// <summary>
    /// Checks again every second until both loads have reported, then clears the flags and redraws
    /// the grid.
    /// </summary>
    private void CheckInvitationsMatchesDone()
    {
        if (this.AllInvitationsDone && this.AllMatchesDone)
        {
            this.AllInvitationsDone = false;
            this.AllMatchesDone = false;
            RefreshInvitationsMatchesGrid();
        }
        else
        {
            this.Invoke("CheckInvitationsMatchesDone", 1.0f);
        }
    }

    /// <summary>
    /// Redraws only when the scene's controller is a MatchesController.
    /// </summary>
    private static void RefreshInvitationsMatchesGrid()
    {
        MatchesController controller = GameObject.Find("Controller").GetComponent<MatchesController>();
        if (controller != null)
        {
            controller.RefreshInvitationsMatchesGrid();
        }
    }

    /// <summary>
    /// Shared callback for created, accepted, rematched and inbox matches.
    /// </summary>
    public void OnMatchStarted(bool success, TurnBasedMatch match)
    {
        if (success)
        {
            this.HandleMatch(match);
        }
        else
        {
            Debug.Log("PlayGamesPlatform.Instance.TurnBased.OnMatchStarted => Error");
        }
    }

    /// <summary>
    /// A match without SelfParticipantId is reloaded by id and handled again only if the reloaded
    /// copy has one; otherwise it is dropped after a log entry. On this player's turn of an active
    /// match, the turn starts. Otherwise the stored state is decoded and the completed-match view
    /// opens.
    /// </summary>
    public void HandleMatch(TurnBasedMatch match)
    {
        if (string.IsNullOrEmpty(match.SelfParticipantId))
        {
            Debug.LogFormat("SelfParticipantId is null! Trying reload all matches...");
            string matchId = match.MatchId;
            PlayGamesPlatform.Instance.TurnBased.GetAllMatches((TurnBasedMatch[] matches) =>
            {
                
                TurnBasedMatch rightMatch = matches.Where(x => x.MatchId == matchId).FirstOrDefault();
                if(rightMatch != null && !string.IsNullOrEmpty(rightMatch.SelfParticipantId))
                {
                    this.HandleMatch(rightMatch);
                }
                else
                {
                    Debug.LogFormat("SelfParticipantId still null after reload all matches! Shit! :(");
                }
            });
            // Returns at once; handling continues only in the reload callback.
            return;
        }
        Debug.LogFormat("HandleMatch => Status : {0}, TurnStatus : {1}", match.Status, match.TurnStatus);
        bool myTurn = match.Status == TurnBasedMatch.MatchStatus.Active && match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn;
        this.oMatch = match;
        if (myTurn)
        {
            this.StartPlayTurn();
        }
        else
        {
            this.oMatch = match;
            this.oMatchState = this.GetMatchState(match);
            this.ShowExistingMatch(match);
        }
        this.RefreshListInvitationsMatches();
        AnalyticsWrapper.NewDesignEvent(string.Format("General:HandleMatch:{0}:{1}:{2}:{3}:{4}" ,
            this.GameState.CurrentLanguage.ToString(),
            this.GetDifficultyText(this.GameStateByLanguage.LastDifficulty),
            this.oMatchState.NLevel,
            match.Status,
            match.TurnStatus));
    }

    /// <summary>
    /// Decodes the match state and opens the completed-match view through the scene's controller.
    /// </summary>
    public void ShowExistingMatch(TurnBasedMatch match)
    {
        this.oMatch = match;
        this.oMatchState = this.GetMatchState(match);
        BaseController controller = GameObject.Find("Controller").GetComponent<BaseController>();
        controller.OpenMatchCompleted();
    }

    public string GetCurrentParticipantId()
    {
        return this.GetCurrentParticipantId(this.oMatch);
    }

    public string GetCurrentParticipantId(TurnBasedMatch match)
    {
        return match.SelfParticipantId;
    }

    public string GetCurrentDisplayName(TurnBasedMatch match)
    {
        return match.Self.DisplayName;
    }

    public string GetOpponentParticipantId()
    {
        return this.GetOpponentParticipantId(this.oMatch);
    }

    /// <summary>
    /// Returns the first participant other than this player, or null when this player is the only
    /// participant, as in an automatch nobody has joined yet.
    /// </summary>
    public string GetOpponentParticipantId(TurnBasedMatch match)
    {
        string currentParticipantId = GetCurrentParticipantId(match);
        if (match.Participants.Count > 1)
        {
            return match.Participants.Where(x => x.ParticipantId != currentParticipantId).Select(x => x.ParticipantId).First();
        }
        return null;
    }

    /// <summary>
    /// Logs, for each language, the NLevel range and size of the three difficulty bands used by
    /// GetRandomLevelForChallenge.
    /// </summary>
    private void TestLevelDistribution()
    {
        foreach (var pair in this.GameLevelLanguages)
        {
            var levels = pair.Value.GameLevels.Where(x => x.Words.Length >= 7 && x.Words.Max(y => y.Length) >= 5).ToList();
            int third = levels.Count / 3;
            Debug.LogFormat("{0}) Easy   => {1} - {2} ({3})", pair.Key, levels.Take(third).Min(x => x.NLevel), levels.Take(third).Max(x => x.NLevel), third);
            Debug.LogFormat("{0}) Medium => {1} - {2} ({3})", pair.Key, levels.Skip(third).Take(third).Min(x => x.NLevel), levels.Skip(third).Take(third).Max(x => x.NLevel), third);
            Debug.LogFormat("{0}) Hard   => {1} - {2} ({3})", pair.Key, levels.Skip(third * 2).Min(x => x.NLevel), levels.Skip(third * 2).Max(x => x.NLevel), levels.Count - third * 2);
        }
    }

    /// <summary>
    /// Only levels with at least seven words and a longest word of at least five letters qualify.
    /// They are split into thirds in file order, and the last third also takes the remainder: 100
    /// qualifying levels give 33 easy, 33 medium and 34 hard. A level is picked at random from the
    /// band for LastDifficulty; any other difficulty value draws from every qualifying level.
    /// </summary>
    public MatchStateEntity GetRandomLevelForChallenge(string matchId, bool automatch, string[] participantIds, string[] displayNames)
    {
        MatchStateEntity ms = new MatchStateEntity();
        ms.MatchId = matchId;
        ms.ParticipantIds = participantIds;
        ms.DisplayNames = displayNames;
        ms.Variant = (uint)this.GameStateByLanguage.LastDifficulty;
        GameLevelLanguageEntity gameLevelsData = this.GameLevelLanguages[this.GameState.CurrentLanguage.ToString()];
        var levels = gameLevelsData.GameLevels.Where(x => x.Words.Length >= 7 && x.Words.Max(y => y.Length) >= 5).ToList();
        int third = levels.Count / 3;
        switch ((uint)this.GameStateByLanguage.LastDifficulty)
        {
            case GOOGLE_PLAY_VARIANT_EASY:
                levels = levels.Take(third).OrderBy(x => Guid.NewGuid()).ToList();
                break;
            case GOOGLE_PLAY_VARIANT_MEDIUM:
                levels = levels.Skip(third).Take(third).OrderBy(x => Guid.NewGuid()).ToList();
                break;
            case GOOGLE_PLAY_VARIANT_HARD:
                levels = levels.Skip(third * 2).OrderBy(x => Guid.NewGuid()).ToList();
                break;
        }
        // Random.Range with int arguments excludes the upper bound, so any index in the list can
        // be picked. The band must not be empty.
        GameLevelEntity gameLevel = levels[UnityEngine.Random.Range(0, levels.Count)];
        this.MatchLevelIndex = gameLevel.NLevel;

        ms.NLevel = gameLevel.NLevel;
        ms.Automatch = automatch;
        ms.Words = new List<MatchWordEntity>();
        // Found has two slots, indexed like ParticipantIds.
        foreach (string word in gameLevel.Words)
        {
            ms.Words.Add(
                new MatchWordEntity
                {
                    Word = word,
                    HiddenWord = false,
                    Found = new bool[2]
                });
        }

        string maxLenWord = GetMaxLenWord(gameLevel.Words);

        // Hidden words are the dictionary words that can be spelled from the longest word's
        // letters, each letter used at most as often as it appears there. The level's own words
        // and the longest word itself are excluded.
        foreach (var pair in gameLevelsData.DictHiddenWords)
        {
            string hiddenWord = pair.Key;
            if (hiddenWord != maxLenWord
                && AreLettersAvailableForOtherWord(maxLenWord, hiddenWord)
                && !gameLevel.Words.Contains(hiddenWord))
            {
                ms.Words.Add(
                    new MatchWordEntity
                    {
                        Word = hiddenWord,
                        HiddenWord = true,
                        Found = new bool[2]
                    });
            }
        }

        // The chosen band is passed in, so the time is scaled against that difficulty's levels
        // only.
        ms.MatchTime = this.GetMatchTime(ms, levels);

        return ms;
    }

    /// <summary>
    /// Starts at two minutes and adds 30 seconds for each sixth of the band's letter-total range by
    /// which the chosen level is above the band minimum, rounded. The result runs from 2 to 5
    /// minutes. Example: band totals of 20 to 50 and a level total of 35 give (35 - 20) / (30 / 6)
    /// = 3, so 3:30. The value is returned as ticks.
    /// </summary>
    private long GetMatchTime(MatchStateEntity ms, List<GameLevelEntity> gameLevels)
    {
        TimeSpan ts = new TimeSpan(0, 2, 0);
        float minLenSum = float.MaxValue;
        float maxLenSum = float.MinValue;
        foreach (GameLevelEntity gameLevel in gameLevels)
        {
            int lenSum = gameLevel.Words.Sum(w => w.Length);
            if (lenSum < minLenSum)
            {
                minLenSum = lenSum;
            }
            if (lenSum > maxLenSum)
            {
                maxLenSum = lenSum;
            }
        }
        float currentLenSum = ms.Words.Where(w => !w.HiddenWord).Sum(w => w.Word.Length);
        float segment = Mathf.Round((currentLenSum - minLenSum) / ((maxLenSum - minLenSum) / 6));
        ts = ts.Add(TimeSpan.FromSeconds(30 * segment));

        return ts.Ticks;
    }

    /// <summary>
    /// Checks letters with counts. Each letter of word is removed from a copy of maxLenWord's
    /// letters, and the check fails as soon as one is missing. Example: from "stone", "tone"
    /// passes, but "toot" fails at its second "o".
    /// </summary>
    private bool AreLettersAvailableForOtherWord(string maxLenWord, string word)
    {
        bool ret = true;
        List<char> lettersAvailable = new List<char>();
        lettersAvailable.AddRange(maxLenWord.ToArray());
        for (int i = 0; i < word.Length; i++)
        {
            if (lettersAvailable.Contains(word[i]))
            {
                lettersAvailable.Remove(word[i]);
            }
            else
            {
                ret = false;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// The strict comparison keeps the first of several longest words. An empty array gives an
    /// empty string.
    /// </summary>
    private string GetMaxLenWord(string[] words)
    {
        int maxLen = 0;
        string ret = string.Empty;
        foreach (string word in words)
        {
            if (word.Length > maxLen)
            {
                maxLen = word.Length;
                ret = word;
            }
        }
        return ret;
    }

    /// <summary>
    /// Runs only when none of the first-run flags are set. FirstLaunchDone is saved before the
    /// analytics events are sent, so they are sent only once.
    /// </summary>
    public void ReportFirstLaunchIfNeeded()
    {
        if (GameStateScript.Instance.GameState != null
          && !GameStateScript.Instance.GameState.FirstTimeShowHelpDone
          && !GameStateScript.Instance.GameState.FirstTimeShowHelpMatchDone
          && !GameStateScript.Instance.GameState.FirstInterationDone
          && !GameStateScript.Instance.GameState.FirstLaunchDone)
        {
            GameStateScript.Instance.GameState.FirstLaunchDone = true;
            GameStateScript.Instance.SaveGameState();
            AnalyticsWrapper.NewDesignEvent(string.Format("General:Game:First Launch"));
            AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", GameStateScript.STARTING_COINS, "Initial Coins", "initial_coins");
        }
    }

    /// <summary>
    /// Only the singleton saves. Duplicates destroyed in Awake skip this.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            this.SaveGameState();
            this.SaveGameStateByLanguage();
        }
    }

    /// <summary>
    /// Expects a Languages root whose children have a Name attribute and contain Translation
    /// elements with Key and Value. A duplicate key is logged and the first value is kept; a
    /// repeated language name makes Dictionary.Add throw.
    /// </summary>
    private void LoadTranslations()
    {
        XDocument xl = XDocument.Parse(this.TranslationsFile.text);

        XElement languages = xl.Element("Languages");
        var languagesList = languages.Elements();
        foreach (var language in languagesList)
        {
            TranslationLanguageEntity tl = new TranslationLanguageEntity();
            tl.LanguageName = language.Attribute("Name").Value;
            foreach (var translation in language.Elements("Translation"))
            {
                string key = translation.Attribute("Key").Value;
                string value = translation.Attribute("Value").Value;
                if (!tl.Translations.ContainsKey(key))
                {
                    tl.Translations.Add(key, value);
                }
                else
                {
                    Debug.LogError("Translation " + key + " duplicated");
                }
            }
            TranslationLanguages.Add(tl.LanguageName, tl);
        }
    }

    /// <summary>
    /// The level asset is Base64-encoded XML. Levels are numbered from 1 in document order, so
    /// NLevel equals CurrentLevelIndex plus one. Each level's words are sorted by length.
    /// </summary>
    private void LoadGameLevels()
    {
        XDocument xl = XDocument.Parse(this.Base64Decode(this.GameLevelsFile.text));
        XElement languages = xl.Element("Languages");
        var languagesList = languages.Elements();
        foreach (var language in languagesList)
        {
            GameLevelLanguageEntity gll = new GameLevelLanguageEntity();
            gll.LanguageName = language.Attribute("Name").Value;
            gll.HiddenWords = this.GetWordsInOrder(language.Attribute("HiddenWords").Value.Split(','));
            int n = 1;
            foreach (var gl in language.Elements("GameLevel"))
            {
                string words = gl.Attribute("Words").Value;
                string hiddenWords = string.Empty;
                if (gl.Attribute("HiddenWords") != null)
                {
                    hiddenWords = gl.Attribute("HiddenWords").Value;
                }
                gll.GameLevels.Add(
                        new GameLevelEntity
                        {
                            NLevel = n,
                            Words = this.GetWordsInOrder(words.Split(','))
                        });
                n++;
            }
            // DictHiddenWords holds the language's hidden words plus every level word, without
            // duplicates. Every value is false; only the keys are used.
            List<string> dictHiddenWords = new List<string>();
            dictHiddenWords.AddRange(gll.HiddenWords);
            foreach (GameLevelEntity gameLevel in gll.GameLevels)
            {
                dictHiddenWords.AddRange(gameLevel.Words);
            }
            gll.DictHiddenWords = dictHiddenWords.Distinct().ToDictionary(key => key, value => false);
            GameLevelLanguages.Add(gll.LanguageName, gll);
        }
    }

    /// <summary>
    /// Adds the language offset to the difficulty: German hard gives 6 + 2 = 8, and English medium
    /// gives 1. Languages not listed use the English values.
    /// </summary>
    public uint GetGooglePlayVariant()
    {
        uint difficulty = (uint)this.GameStateByLanguage.LastDifficulty;
        switch (this.GameState.CurrentLanguage)
        {
		case SystemLanguage.English:
            return difficulty;
		case SystemLanguage.Italian:
            return GOOGLE_PLAY_VARIANT_ITALIAN + difficulty;
		case SystemLanguage.German:
            return GOOGLE_PLAY_VARIANT_GERMAN + difficulty;
		case SystemLanguage.Spanish:
            return GOOGLE_PLAY_VARIANT_SPANISH + difficulty;
        case SystemLanguage.French:
            return GOOGLE_PLAY_VARIANT_FRENCH + difficulty;
        }
        return difficulty;
    }

    /// <summary>
    /// Sorts shortest first. List.Sort is not stable, so words of equal length may not keep their
    /// source order.
    /// </summary>
    private string[] GetWordsInOrder(string[] words)
    {
        List<string> wordsInOrder = new List<string>(words);
        wordsInOrder.Sort(delegate(string x, string y) {
            int lenX = x.Length;
            int lenY = y.Length;
            if(lenX > lenY)
            {
                return 1;
            }
            else if(lenX < lenY)
            {
                return -1;
            }
            return 0;
        });
        return wordsInOrder.ToArray();
    }

    /// <summary>
    /// Throws an out-of-range exception once CurrentLevelIndex reaches the level count.
    /// InitializeLevel and AreWordStatesNullOrInconsistent check AllLevelCompleted before calling
    /// it.
    /// </summary>
    public GameLevelEntity GetCurrentLevel()
    {
        return this.GameLevelLanguages[this.GameState.CurrentLanguage.ToString()].GameLevels[this.GameStateByLanguage.CurrentLevelIndex];
    }

    /// <summary>
    /// Returns the letters of the first longest word, or null for an empty array.
    /// </summary>
    public char[] GetMaxLetters(string[] words)
    {
        int maxLen = 0;
        char[] ret = null;
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i].Length > maxLen)
            {
                maxLen = words[i].Length;
                ret = words[i].ToCharArray();
            }
        }
        return ret;
    }

    /// <summary>
    /// Saves the new index before InitializeLevel. The rating counter advances only while it is not
    /// N_RATE_DONE.
    /// </summary>
    public void NextLevel()
    {
        this.GameStateByLanguage.CurrentLevelIndex++;
        this.SaveGameStateByLanguage();
        if (GameStateScript.Instance.GameState.NLevelsFromAskingRating != GameStateScript.N_RATE_DONE)
        {
            this.GameState.NLevelsFromAskingRating++;
            this.SaveGameState();
        }
        this.InitializeLevel(true);
    }

    /// <summary>
    /// Does nothing after the last level. Otherwise it sets the last correct-word and last action
    /// times to now, and rebuilds the word states when reset is true or none exist. It reports the
    /// level start when SingletonController exists.
    /// </summary>
    public void InitializeLevel(bool reset)
    {
        if (!this.AllLevelCompleted())
        {
            this.GameState.LastCorrectWordDateAndTime = DateTime.Now.Ticks;
            this.GameState.LastActionDateAndTime = DateTime.Now.Ticks;
            this.SaveGameState();
            if (reset)
            {
                this.SetupLevelState();
            }
            else if (this.GameStateByLanguage.WordStates == null)
            {
                this.SetupLevelState();
            }
            if (SingletonController.Instance != null)
            {
                SingletonController.Instance.ReportLevelStarted(this.GetCurrentLevel().NLevel);
            }
        }
    }

    /// <summary>
    /// Decides whether this level carries a coin reward and returns its amount, or 0. A spacing
    /// threshold is drawn from 10 to 24 levels; it is 5 to 9 when coins are below 25 and 20 to 49
    /// when coins are above 200. Once that many levels have passed since the last reward, the
    /// amount is drawn from 1 to one less than the longest word length. With low coins it equals
    /// that length, and with high coins it stays below half of it. Example: 100 coins and a longest
    /// word of 6 give 1 to 5.
    /// </summary>
    private int GetRandomRewardCoins(string[] words, out int maxLength)
    {
        int min = 10;
        int max = 25;

        if (this.GameState.CurrentCoins < FREE_COINS_EARNED_REWARDED_VIDEO)
        {
            min = 5;
            max = 10;
        }
        if (this.GameState.CurrentCoins > GameStateScript.STARTING_COINS)
        {
            min = 20;
            max = GameStateScript.N_HIDDEN_WORDS_FOR_REWARD;
        }

        int rand = UnityEngine.Random.Range(min, max);
        int levelsSinceReward = this.GameStateByLanguage.CurrentLevelIndex - this.GameStateByLanguage.LastRewardCoinsLevelIndex;
        bool mustAdd = levelsSinceReward >= rand;
        int randLetter = 0;
        // maxLength stays 0 when no reward is due. SetupLevelState uses it to find the word that
        // receives the reward.
        maxLength = 0;
        if (mustAdd)
        {
            maxLength = this.GetWordsMaxLength(words);
            int min1 = 1;
            int max1 = maxLength;
            if (this.GameState.CurrentCoins < FREE_COINS_EARNED_REWARDED_VIDEO)
            {
                min1 = maxLength;
                max1 = maxLength;
            }
            if (this.GameState.CurrentCoins > GameStateScript.STARTING_COINS)
            {
                min1 = 1;
                max1 = maxLength / 2;
            }
            randLetter = UnityEngine.Random.Range(min1, max1);
        }

        return randLetter;
    }

    /// <summary>
    /// Rebuilds the current level's word states with every letter hidden. A drawn reward goes on
    /// the first word of maximal length, which is the first longest word because words are sorted
    /// by length.
    /// </summary>
    private void SetupLevelState()
    {
        GameLevelEntity level =  this.GetCurrentLevel();
        string[] words = level.Words;
        int maxLenWord;
        int rewardLetter = GetRandomRewardCoins(words, out maxLenWord);
        bool rewardSet = false;

        this.GameStateByLanguage.WordStates = new LevelWordState[words.Length];

        if (rewardLetter > 0)
        {
            // Recording the level here makes the next reward's spacing count from this level.
            this.GameStateByLanguage.LastRewardCoinsLevelIndex = this.GameStateByLanguage.CurrentLevelIndex;
        }

        for (int i = 0; i < this.GameStateByLanguage.WordStates.Length; i++)
        {
            this.GameStateByLanguage.WordStates[i] = new LevelWordState();
            LevelWordState wordState = this.GameStateByLanguage.WordStates[i];
            wordState.Word = words[i];
            wordState.Guessed = false;
            wordState.RewardCoins = 0;
            string word = words[i];
            wordState.LetterStates = new bool[word.Length];
            for (int j = 0; j < wordState.LetterStates.Length; j++)
            {
                wordState.LetterStates[j] = false;
            }
            if (!rewardSet && word.Length == maxLenWord && rewardLetter > 0)
            {
                wordState.RewardCoins = rewardLetter;
                rewardSet = true;
            }
        }

        this.SaveGameStateByLanguage();
    }

    private int GetWordsMaxLength(string[] words)
    {
        int maxLen = 0;
        foreach (string word in words)
        {
            if (word.Length > maxLen)
            {
                maxLen = word.Length;
            }
        }
        return maxLen;
    }

    /// <summary>
    /// Marks the word at wordIndex as guessed and saves the per-language state.
    /// </summary>
    public void WordGuessed(int wordIndex)
    {
        this.GameStateByLanguage.WordStates[wordIndex].Guessed = true;
        this.SaveGameStateByLanguage();
    }

    /// <summary>
    /// Reveals one letter per call, scanning column by column: letter 0 of each unguessed word in
    /// order, then letter 1, and so on. A word's last letter is never revealed, and the out values
    /// name the letter that was revealed. It returns false when a whole pass finds no word with a
    /// hidden or revealed letter at that position. Example: "cat" and "dog" reveal c, d, a, o, then
    /// return false. The change is made in memory only; this method does not save it.
    /// </summary>
    public bool ShowLetter(out int wordIndex, out int letterIndex)
    {
        bool ret = false;
        string[] words = this.GetCurrentLevel().Words;
        wordIndex = 0;
        letterIndex = 0;
        bool noLetterAtIndex = true;
        while (true)
        {
            LevelWordState lw = this.GameStateByLanguage.WordStates[wordIndex];
            if (!lw.Guessed && letterIndex < lw.LetterStates.Length - 1)
            {
                bool letterState = lw.LetterStates[letterIndex];
                if (!letterState)
                {
                    lw.LetterStates[letterIndex] = true;
                    ret = true;
                    break;
                }
                else
                {
                    // A revealed letter at this position means a later position may still hold
                    // hidden letters, so the scan moves on to the next column instead of stopping.
                    noLetterAtIndex = false;
                }
            }


            wordIndex++;
            if (wordIndex >= words.Length)
            {
                if (noLetterAtIndex)
                {
                    break;
                }
                else
                {
                    wordIndex = 0;
                    letterIndex++;
                    noLetterAtIndex = true;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Looks up the current language's table. Literal backslash-n sequences become line breaks, and
    /// a missing key returns "Undefined".
    /// </summary>
    public string GetText(string key)
    {
        TranslationLanguageEntity tl = this.TranslationLanguages[this.GameState.CurrentLanguage.ToString()];
        string value;
        if (tl.Translations.TryGetValue(key, out value))
        {
            return value.Replace("\\n", "\n");
        }
        return "Undefined";
    }

    /// <summary>
    /// Only the current level's words count.
    /// </summary>
    public bool WordExistsInSolutions(string word)
    {
        GameLevelEntity gameLevelData = this.GetCurrentLevel();
        if (gameLevelData.Words.Contains(word))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks the whole language dictionary, which also holds every level's words.
    /// </summary>
    public bool WordExistsInHiddenWords(string word)
    {
        GameLevelLanguageEntity gameLevelLanguage = this.GameLevelLanguages[GameState.CurrentLanguage.ToString()];
        return gameLevelLanguage.DictHiddenWords.ContainsKey(word);
    }

    /// <summary>
    /// Returns false while either state is not loaded yet; otherwise true once the level index
    /// reaches the level count.
    /// </summary>
    public bool AllLevelCompleted()
    {
        if (this.GameStateByLanguage != null && this.GameState != null)
        {
            return this.GameStateByLanguage.CurrentLevelIndex >= this.GameLevelLanguages[GameStateScript.Instance.GameState.CurrentLanguage.ToString()].GameLevels.Count;
        }
        return false;
    }
}
