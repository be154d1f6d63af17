/*
 * Serializable records describing a match: its id, players' ids and display names, level number,
 * variant, and a list of words. Each word carries a hidden flag and a found-flag array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.General
{
    [Serializable]
    public class MatchStateEntity
    {
        public string MatchId;
        public bool Automatch;
        public long MatchTime;
        public int NLevel;
        public string[] ParticipantIds;
        public string[] DisplayNames;
        public List<MatchWordEntity> Words;
        public UInt32 Variant;
        /// <summary>
        /// Joins only the word texts, comma-separated; LINQ throws if Words is null.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",",Words.Select(x => x.Word).ToArray());
        }
    }

    [Serializable]
    public class MatchWordEntity
    {
        public string Word;
        public bool HiddenWord;
        public bool[] Found;
    }
}
