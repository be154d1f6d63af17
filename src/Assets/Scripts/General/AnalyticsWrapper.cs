/*
 * Forwards game telemetry to GameAnalytics and, when a Google Analytics object was supplied,
 * mirrors it to Google Analytics too. Initialize has to run first, because every New* method does
 * nothing until it sets the flag, while the two Send methods only check that the Google object is
 * non-null. Each New* method reports to GameAnalytics, then sends Google a comma-joined summary as
 * the event action, with an empty label and zero value, then writes a debug log. Progression
 * events share one dictionary that suppresses repeats of the same key.
 */
using GameAnalyticsSDK;
using System.Collections.Generic;

namespace Assets.Scripts.General
{
    public static class AnalyticsWrapper
    {
        /// <summary>
        /// Set once and never reset, so later Initialize calls are ignored and the first
        /// googleAnalytics argument stays in use.
        /// </summary>
        private static bool _gameAnalyticsInitialized = false;

        private static GoogleAnalyticsV4 _googleAnalytics;

        /// <summary>
        /// Holds the time of the last call per progression key, whether or not that call was sent;
        /// progression03 is not in the key, so calls that differ only by it share one window.
        /// </summary>
        private static Dictionary<string, System.DateTime> dLevelProgressionDone = new Dictionary<string, System.DateTime>();

        public static void Initialize(GoogleAnalyticsV4 googleAnalytics)
        {
            if (!_gameAnalyticsInitialized)
            {
                _googleAnalytics = googleAnalytics;

                UnityEngine.Debug.Log("Initialize GameAnalytics...");
                GameAnalytics.Initialize();

                _gameAnalyticsInitialized = true;
            }
        }

        public static void SendGoogleAnalyticsEvent(string eventCategory, string eventAction, string eventLabel, long value)
        {
            // Null when Initialize never ran or was given null; Google events are then dropped
            // silently, while GameAnalytics still receives them.
            if (_googleAnalytics != null)
            {
                _googleAnalytics.LogEvent(eventCategory, eventAction, eventLabel, value);
            }
        }

        public static void SendGoogleAnalyticsScreen(string title)
        {
            if (_googleAnalytics != null)
            {
                _googleAnalytics.LogScreen(title);
            }
        }

        public static void NewDesignEvent(string eventName)
        {
            if (_gameAnalyticsInitialized)
            {
                GameAnalytics.NewDesignEvent(eventName);
                SendGoogleAnalyticsEvent("Design Event", eventName, string.Empty, 0);

                UnityEngine.Debug.Log("NewDesignEvent => " + eventName);
            }
        }

        public static void NewResourceEvent(GAResourceFlowType source, string currency, int amount, string itemType, string itemId)
        {
            if (_gameAnalyticsInitialized)
            {
                GameAnalytics.NewResourceEvent(source, currency, amount, itemType, itemId);
                // Google gets no separate fields here, since the whole tuple goes into the action
                // string, such as "Source,gold,10,shop,sword".
                SendGoogleAnalyticsEvent("Resource Event", string.Join(",", new[] { source.ToString(), currency, amount.ToString(), itemType, itemId }), string.Empty, 0);

                UnityEngine.Debug.Log("NewResourceEvent => " + string.Join(",", new[] { source.ToString(), currency, amount.ToString(), itemType, itemId }));
            }
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message, bool sendToGoogleAnalytics)
        {
            if (_gameAnalyticsInitialized)
            {
                GameAnalytics.NewErrorEvent(severity, message);
                if (sendToGoogleAnalytics)
                {
                    // Error messages reach Google only when the caller asks for it; GameAnalytics
                    // always gets them.
                    SendGoogleAnalyticsEvent("Error Event", severity.ToString() + " : " + message, string.Empty, 0);
                }

                UnityEngine.Debug.Log("NewErrorEvent => " + string.Join(",", new[] { severity.ToString(), message }));
            }
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            if (_gameAnalyticsInitialized)
            {
                GameAnalytics.NewBusinessEventGooglePlay(currency, amount, itemType, itemId, cartType, receipt, signature);
                // Receipt and signature go to GameAnalytics and the debug log but are left out of
                // the Google summary.
                SendGoogleAnalyticsEvent("In-App Event", string.Join(",", new[] { currency, amount.ToString(), itemType, itemId, cartType }), string.Empty, 0);

                UnityEngine.Debug.Log("NewBusinessEventGooglePlay => " + string.Join(",", new[] { currency, amount.ToString(), itemType, itemId, cartType, receipt, signature }));
            }
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int progression03)
        {
            if (_gameAnalyticsInitialized)
            {
                // For example, Start, "World1", "Level3" gives the key "Start-World1-Level3".
                var sKey = progressionStatus.ToString() + "-" + progression01 + "-" + progression02;
                var send = true;
                System.DateTime prevSentTime;
                if (dLevelProgressionDone.TryGetValue(sKey, out prevSentTime))
                {
                    // The stored time is refreshed even when the event is suppressed. With calls
                    // every 20 s, the one at 0 s is sent, the one at 20 s is not (20 is not > 30)
                    // and resets the clock, and the one at 40 s again measures 20 s. A steady
                    // stream of calls under 30 s apart is never sent again, and a gap of exactly
                    // 30 s is also suppressed.
                    send = System.DateTime.Now.Subtract(prevSentTime).TotalSeconds > 30;
                    dLevelProgressionDone[sKey] = System.DateTime.Now;
                }
                else
                {
                    dLevelProgressionDone.Add(sKey, System.DateTime.Now);
                }

                if (send)
                {
                    GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02, progression03);

                    // Only Start also logs a Google screen view, named like "World1 - Level3".
                    if (progressionStatus == GAProgressionStatus.Start)
                    {
                        SendGoogleAnalyticsScreen(progression01 + " - " + progression02);
                    }

                    SendGoogleAnalyticsEvent("Progression Event", string.Join(",", new[] { progressionStatus.ToString(), progression01, progression02, progression03.ToString() }), string.Empty, 0);

                    UnityEngine.Debug.Log("NewProgressionEvent => " + string.Join(",", new[] { progressionStatus.ToString(), progression01, progression02, progression03.ToString() }));
                }
            }
        }
    }
}
