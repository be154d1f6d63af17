/*
 * Serializable level record pairing a level number with its word list.
 */
using System;

[Serializable]
public class GameLevelEntity
{
    public int NLevel;
    public string[] Words;
}
