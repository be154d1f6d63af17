/*
 * Progress for one level word: guessed flag, coin reward, letter flags.
 */
using System;

[Serializable]
public class LevelWordState
{
    public string Word;
    public bool Guessed;
    public int RewardCoins;
    public bool[] LetterStates;
}
