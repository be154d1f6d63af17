// Stand-in for the Google Analytics V4 plugin (an analytics service): a component whose calls are
// recorded in Events and logged; nothing is sent anywhere.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    /// <summary>The calls made, as "Kind:values" lines.</summary>
    public static List<string> Events = new List<string>();

    static void Record(string call)
    {
        Events.Add(call);
        Debug.Log("GoogleAnalytics " + call);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Record(string.Join(":", "Event", eventCategory, eventAction, eventLabel, value));
    }

    public void LogScreen(string title) { Record("Screen:" + title); }
}
