/*
 * Per-language level content: hidden words as an array and as a dictionary, plus a level list that
 * starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameLevelLanguageEntity
{
    public string LanguageName;
    public string[] HiddenWords;
    public Dictionary<string, bool> DictHiddenWords;
    public List<GameLevelEntity> GameLevels = new List<GameLevelEntity>();
}
