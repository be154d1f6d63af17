/*
 * Exercises game start-up, saved-state handling, analytics throttling, several UI components and
 * the level data, through the NewPhone, GameHost and Player helpers and the PlayerPrefs store they
 * share. Each test calls NewPhone.Start first. State is saved through the State object and then
 * checked after a second GameHost.Start, which is expected to load it back. Analytics checks read
 * the event lists kept by GameAnalytics and GoogleAnalyticsV4.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Components;
using Assets.Scripts.General;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartAndComponentsTests
{
    [Fact]
    public void StartsWithANewOrTheSavedStateAndDropsTamperedData()
    {
        // A fresh start with a German locale string is expected to pick German and begin with 200
        // coins at level index 0.
        NewPhone.Start("de_DE.UTF-8");
        Assert.Equal(200, NewPhone.State.GameState.CurrentCoins);
        Assert.Equal(0, NewPhone.State.GameStateByLanguage.CurrentLevelIndex);
        Assert.Equal(SystemLanguage.German, NewPhone.State.GameState.CurrentLanguage);
        Assert.Equal("200", NewPhone.Text("LabelCoins"));

        NewPhone.State.GameState.CurrentCoins = 150;
        NewPhone.State.GameStateByLanguage.CurrentLevelIndex = 2;
        NewPhone.State.SaveGameState();
        NewPhone.State.SaveGameStateByLanguage();
        GameHost.Start();
        Assert.Equal(150, NewPhone.State.GameState.CurrentCoins);
        // The stored level index is zero-based but the label is one-based, so index 2 shows as
        // "3".
        Assert.Equal("3", NewPhone.Text("LabelLevel"));

        // Level progress is kept per language: Italian starts at index 0, and switching back to
        // German restores index 2.
        NewPhone.State.ChangeCurrentLanguage(SystemLanguage.Italian);
        Assert.Equal(0, NewPhone.State.GameStateByLanguage.CurrentLevelIndex);
        NewPhone.State.ChangeCurrentLanguage(SystemLanguage.German);
        Assert.Equal(2, NewPhone.State.GameStateByLanguage.CurrentLevelIndex);

        Player.Reset();
        // After this PlayerPrefs entry is overwritten, the restart is expected to discard the
        // saved 150 coins and fall back to the new-game value of 200.
        PlayerPrefs.SetString("HC", "0");
        PlayerPrefs.Save();
        GameHost.Start();
        Assert.Equal(200, NewPhone.State.GameState.CurrentCoins);
    }

    [Fact]
    public void SavedWordStatesThatDoNotFitTheLevelAreRebuilt()
    {
        NewPhone.Start();
        // Corrupts one saved word and marks another as guessed, so the saved list no longer
        // matches the level.
        NewPhone.State.GameStateByLanguage.WordStates[0].Word = "XYZ";
        NewPhone.State.GameStateByLanguage.WordStates[1].Guessed = true;
        NewPhone.State.SaveGameStateByLanguage();
        GameHost.Start();
        // The whole list is expected to be rebuilt from the level's words, with every guessed flag
        // cleared, not just the bad entry.
        Assert.Equal(NewPhone.Words, NewPhone.State.GameStateByLanguage.WordStates.Select(w => w.Word));
        Assert.DoesNotContain(NewPhone.State.GameStateByLanguage.WordStates, w => w.Guessed);
    }

    [Fact]
    public void AnalyticsSendNothingBeforeInitializeAndDropRepeatedProgression()
    {
        NewPhone.Start(askConsent: true);
        // This event comes before Initialize, so nothing should be recorded.
        AnalyticsWrapper.NewDesignEvent("General:Test");
        Assert.Empty(GameAnalytics.Events);

        AnalyticsWrapper.Initialize(SingletonController.Instance.GetComponent<GoogleAnalyticsV4>());
        AnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Start, "English", "Level 0001", 200);
        AnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Start, "English", "Level 0001", 190);
        // Two Start events for the same language and level in a row produce one progression event.
        // The screen view is still recorded.
        Assert.Single(GameAnalytics.Events, e => e.StartsWith("Progression:"));
        Assert.Contains("Screen:English - Level 0001", GoogleAnalyticsV4.Events);

        // Reads the private static dictionary through reflection. It is keyed
        // "status-language-level" and holds the time of the last send.
        IDictionary sent = (IDictionary)typeof(AnalyticsWrapper).GetField("dLevelProgressionDone", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // If the last send is moved 31 seconds into the past, the next repeat counts as new and is
        // sent, which makes two events.
        sent["Start-English-Level 0001"] = DateTime.Now.AddSeconds(-31);
        AnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Start, "English", "Level 0001", 180);
        Assert.Equal(2, GameAnalytics.Events.Count(e => e.StartsWith("Progression:")));

        sent["Start-English-Level 0001"] = DateTime.Now.AddSeconds(-20);
        AnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Start, "English", "Level 0001", 170);
        Assert.Equal(2, GameAnalytics.Events.Count(e => e.StartsWith("Progression:")));
        Assert.True(DateTime.Now.Subtract((DateTime)sent["Start-English-Level 0001"]).TotalSeconds < 1);
    }

    /// <summary>
    /// Builds a Button whose first child holds an Image, because the toggle tests read the child at
    /// index 0.
    /// </summary>
    static GameObject WithChildImage(string name)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<Button>();
        new GameObject("Image").transform.SetParent(go.transform, false);
        go.transform.GetChild(0).gameObject.AddComponent<Image>();
        return go;
    }

    [Fact]
    public void UIComponentsWork()
    {
        NewPhone.Start();
        GameObject toggleObject = WithChildImage("toggle");
        ToggleButtonScript toggle = toggleObject.AddComponent<ToggleButtonScript>();
        toggle.CheckedState = new Sprite();
        GameObject multi = WithChildImage("multi");
        MultivaluesToggleButtonScript values = multi.AddComponent<MultivaluesToggleButtonScript>();
        values.Values = new[] { "a", "b", "c" };
        values.Images = new[] { new Sprite(), new Sprite(), new Sprite() };
        GameObject flags = new GameObject("flags");
        flags.AddComponent<Image>();
        MultiImageButton flag = flags.AddComponent<MultiImageButton>();
        flag.Images = new[] { new Sprite(), new Sprite(), new Sprite() };
        flag.CurrentIndex = 2;
        LocalizationUIText label = new GameObject("label").AddComponent<LocalizationUIText>();
        label.key = "lblLevel";
        new GameObject("fps").AddComponent<FPSDisplay>();
        Player.Frame();

        toggleObject.GetComponent<Button>().onClick.Invoke();
        Assert.True(toggle.Checked);
        Assert.Same(toggle.CheckedState, toggleObject.transform.GetChild(0).GetComponent<Image>().sprite);
        // Three clicks step through the values and wrap around: b, c, then back to a.
        string[] seen = Enumerable.Range(0, 3).Select(i => { multi.GetComponent<Button>().onClick.Invoke(); return values.CurrentValue; }).ToArray();
        Assert.Equal(new[] { "b", "c", "a" }, seen);
        Player.Frame();
        // CurrentIndex was set to 2, so the flag shows the third sprite.
        Assert.Same(flag.Images[2], flags.GetComponent<Image>().sprite);
        Assert.Equal("Level", label.GetComponent<Text>().text);

        AnimationScript animation = new GameObject("animation").AddComponent<AnimationScript>();
        animation.PopupWindow = new GameObject("window");
        animation.GrayoutBackground = new GameObject("grayout");
        // An argument of 0 hides the grayout and 1 shows it.
        animation.ShowHideGrayout(0);
        Assert.False(animation.GrayoutBackground.activeSelf);
        animation.ShowHideGrayout(1);
        Assert.True(animation.GrayoutBackground.activeSelf);
        animation.SlideInAnimation();
        // The slide-in starts the window 1100 units up. After 1.5 s it is near 550, compared at
        // zero decimal places, and after 3.5 s in total it rests at 0.
        Assert.Equal(1100f, animation.PopupWindow.transform.localPosition.y);
        Player.Run(1.5f);
        Assert.Equal(550f, animation.PopupWindow.transform.localPosition.y, 0);
        Player.Run(2f);
        Assert.Equal(0f, animation.PopupWindow.transform.localPosition.y);
        // The FPS label pairs frame time with its reciprocal: 20 ms per frame gives 1000 / 20 = 50
        // fps.
        Assert.Contains("20.0 ms (50 fps)", GUI.Labels);
    }

    [Fact]
    public void EveryLevelOfEveryLanguageCanBeSpelledFromItsLongestWord()
    {
        NewPhone.Start();
        foreach (SystemLanguage language in new[] { SystemLanguage.English, SystemLanguage.Italian, SystemLanguage.German, SystemLanguage.French, SystemLanguage.Spanish })
        {
            NewPhone.State.ChangeCurrentLanguage(language);
            int bigLevels = 0;
            // Walks the level indexes until AllLevelCompleted reports that the index is past the
            // last level.
            for (int i = 0; ; i++)
            {
                NewPhone.State.GameStateByLanguage.CurrentLevelIndex = i;
                if (NewPhone.State.AllLevelCompleted()) break;
                string[] words = NewPhone.State.GetCurrentLevel().Words;
                string board = new string(NewPhone.State.GetMaxLetters(words));
                foreach (string word in words)
                {
                    string left = board;
                    foreach (char c in word)
                    {
                        Assert.True(left.IndexOf(c) >= 0, language + ": " + word + " can't be spelled on " + board);
                        left = left.Remove(left.IndexOf(c), 1);
                    }
                }
                Assert.Equal(words.Length, words.Distinct().Count());
                // Counts the large levels, those with at least 7 words and a board of 5 or more
                // letters. Each language needs at least six.
                if (words.Length >= 7 && board.Length >= 5) bigLevels++;
            }
            Assert.True(bigLevels >= 6, language + " has too few levels for matches");
        }
    }
}
