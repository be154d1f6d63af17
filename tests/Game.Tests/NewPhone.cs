/*
 * Helpers that reset every fake service and boot the game on a fresh data folder, then drive it by
 * object name. Taps fail the test with a dump of the screen, drags spell a word letter by letter,
 * and readers return label text, sorted board letters and found words.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.General;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using GooglePlayGames;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays on a new phone: its own data folder, LANG, Play Games server and
/// analytics not yet started.</summary>
static class NewPhone
{
    public static void Start(string lang = "en_US.UTF-8", bool askConsent = false)
    {
        Player.Reset();
        // A new folder per call keeps saved games from earlier tests from loading.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "wordgame-tests", Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("LANG", lang);
        Phone.Extras.Clear();
        PlayGamesServer.Reset();
        ConsentInformation.IsRequestLocationInEeaOrUnknown = askConsent;
        // Reflection resets the private static flag and clears the progression dictionary, so
        // analytics starts again as on a first launch.
        FieldInfo initialized = typeof(AnalyticsWrapper).GetField("_gameAnalyticsInitialized", BindingFlags.NonPublic | BindingFlags.Static);
        initialized.SetValue(null, false);
        ((IDictionary)typeof(AnalyticsWrapper).GetField("dLevelProgressionDone", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        GameAnalytics.Events.Clear();
        GoogleAnalyticsV4.Events.Clear();
        NativeShare.Shared.Clear();
        MobileAds.Log.Clear();
        AndroidNotificationCenter.Scheduled.Clear();
        Application.OpenedUrls.Clear();
        GameHost.Start();
    }

    public static GameStateScript State { get { return GameStateScript.Instance; } }

    /// <summary>From MainScreen to the level, past the first help.</summary>
    public static void Play()
    {
        Tap("btnPlay");
        if (GameHost.Popup() == "HelpPopup") Tap("btnCloseHelp");
    }

    public static void Tap(string name)
    {
        string failed = GameHost.Tap(name);
        // The message carries the screen, so a failed tap shows what was there.
        Xunit.Assert.True(failed == null, failed + "\n" + GameHost.Screen());
    }

    public static string Drag(string word)
    {
        // Each letter becomes its own string, one per tile dragged.
        return GameHost.Drag(word.Select(c => c.ToString()).ToArray());
    }

    public static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    public static string Board()
    {
        // Letters are sorted so the result ignores positions: a board with T, E and A gives "AET".
        return string.Concat(GameObject.Find("pnlBoard").GetComponentsInChildren<Transform>().Where(t => t.tag == "Letter").Select(t => t.GetComponentInChildren<Text>().text).OrderBy(c => c));
    }

    public static string[] Words { get { return State.GetCurrentLevel().Words; } }

    public static bool Found(string word) { return State.GameStateByLanguage.WordStates.Any(w => w.Word == word && w.Guessed); }
}
