// Stand-in for the GameAnalytics SDK (an analytics service): each call is recorded in Events and
// logged; nothing is sent anywhere.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined = 0, Source = 1, Sink = 2 }

    public enum GAErrorSeverity { Undefined = 0, Debug = 1, Info = 2, Warning = 3, Error = 4, Critical = 5 }

    public enum GAProgressionStatus { Undefined = 0, Start = 1, Complete = 2, Fail = 3 }

    public static class GameAnalytics
    {
        /// <summary>The calls made, as "Kind:values" lines.</summary>
        public static List<string> Events = new List<string>();

        static void Record(string call)
        {
            Events.Add(call);
            Debug.Log("GameAnalytics " + call);
        }

        public static void Initialize() { Record("Initialize"); }

        public static void NewDesignEvent(string eventName) { Record("Design:" + eventName); }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record(string.Join(":", "Resource", flowType, currency, amount, itemType, itemId));
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message) { Record(string.Join(":", "Error", severity, message)); }

        /// <summary>
        /// Receipt and signature are dropped here; the real SDK passes them on for purchase
        /// validation.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Record(string.Join(":", "Business", currency, amount, itemType, itemId, cartType));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            Record(string.Join(":", "Progression", progressionStatus, progression01, progression02, score));
        }
    }
}
