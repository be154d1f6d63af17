/*
 * One language's name with a key-to-text translation table that starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TranslationLanguageEntity
{
    public string LanguageName;
    public Dictionary<string, string> Translations = new Dictionary<string, string>();
}
