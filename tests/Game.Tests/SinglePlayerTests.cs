/*
 * End-to-end tests of single-player play on the first levels: word checks, hidden words, coins,
 * hints, shuffle, missing-word reports, achievements, daily rewards, settings and continuing from
 * instant-game data. Each test starts on a new phone with 200 coins, and several restart the host
 * with GameHost.Start to check what was saved.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SinglePlayerTests
{
    [Fact]
    public void PlayALevel()
    {
        NewPhone.Start();
        NewPhone.Play();
        Assert.Equal("AET", NewPhone.Board());
        // Drag reports the word and whether it was correct, wrong or already found.
        Assert.Equal("word: TEA (correct)", NewPhone.Drag("TEA"));
        Assert.Contains("TEA", GameHost.Screen());
        Assert.Equal("word: AET (wrong)", NewPhone.Drag("AET"));
        Assert.DoesNotContain("AET", NewPhone.State.GameStateByLanguage.WordFoundStates);
        Assert.Equal("word: TEA (already found)", NewPhone.Drag("TEA"));

        // ETA is accepted as a hidden word and raises the hidden-word counter to 1/50.
        NewPhone.Drag("ETA");
        Assert.Equal("1/50", NewPhone.Text("txtHiddenWordsFound"));
        NewPhone.Tap("btnCloseHiddenWords");
        // Removing ETA and setting the counter to 49 makes the next find the fiftieth: it pays 25
        // coins (200 to 225) and resets the counter to 0/50.
        NewPhone.State.GameStateByLanguage.WordFoundStates.Remove("ETA");
        NewPhone.State.GameStateByLanguage.HiddenWordsFound = 49;
        NewPhone.Drag("ETA");
        Player.Run(1);
        Assert.Equal(225, NewPhone.State.GameState.CurrentCoins);
        Assert.Equal("0/50", NewPhone.Text("txtHiddenWordsFound"));

        // With RewardCoins set to 2, finding EAT raises coins from 225 to 235.
        NewPhone.State.GameStateByLanguage.WordStates.First(w => w.Word == "EAT").RewardCoins = 2;
        NewPhone.Drag("EAT");
        Assert.Equal(235, NewPhone.State.GameState.CurrentCoins);

        // After a restart, the found words are read back from saved data.
        GameHost.Start();
        Assert.True(NewPhone.Found("TEA"));
        Assert.True(NewPhone.Found("EAT"));
        Assert.False(NewPhone.Found("ATE"));
    }

    [Fact]
    public void CompleteLevelsUpToTheLast()
    {
        NewPhone.Start();
        NewPhone.Play();
        foreach (string word in NewPhone.Words) NewPhone.Drag(word);
        Assert.Equal("LevelCompletedPopup", GameHost.Popup());
        NewPhone.Tap("btnNextLevel");
        NewPhone.Tap("btnCloseAskSuperOfferPack");
        Assert.Equal("OPST", NewPhone.Board());
        Assert.Equal("2", NewPhone.Text("LabelLevel"));

        // With the counter at 19, completing one more level brings the rating request.
        NewPhone.State.GameState.NLevelsFromAskingRating = 19;
        foreach (string word in NewPhone.Words) NewPhone.Drag(word);
        NewPhone.Tap("btnNextLevel");
        Assert.Equal("AskRatePopup", GameHost.Popup());
        NewPhone.Tap("btnCancelRate");

        // Jumping to index 9 and reloading makes the next completion the last level, which ends on
        // AllLevelsCompletedPopup and returns to MainScreen.
        NewPhone.State.GameStateByLanguage.CurrentLevelIndex = 9;
        NewPhone.State.InitializeLevel(true);
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        // Today's reward date keeps the daily reward popup from blocking Play.
        NewPhone.State.GameState.LastDailyRewardDate = DateTime.Today.Ticks;
        NewPhone.Tap("btnPlay");
        foreach (string word in NewPhone.Words) NewPhone.Drag(word);
        NewPhone.Tap("btnNextLevel");
        Assert.Equal("AllLevelsCompletedPopup", GameHost.Popup());
        NewPhone.Tap("btnOkAllLevelsCompleted");
        Assert.Equal("MainScreen", Player.SceneName);
    }

    [Fact]
    public void HintShowsALetterForCoinsOrOpensTheShop()
    {
        NewPhone.Start();
        NewPhone.Play();
        NewPhone.Tap("btnShowLetter");
        // A hint costs 25 coins and reveals the first letter of the first word; with 20 coins it
        // opens the shop and takes nothing.
        Assert.Equal(175, NewPhone.State.GameState.CurrentCoins);
        Assert.Contains("words: A__ ___ ___", GameHost.Screen());
        NewPhone.State.GameState.CurrentCoins = 20;
        NewPhone.Tap("btnShowLetter");
        Assert.Equal("ShopPopup", GameHost.Popup());
        Assert.Equal(20, NewPhone.State.GameState.CurrentCoins);
    }

    [Fact]
    public void HintsNeverShowTheLastLetterOfAWord()
    {
        NewPhone.Start();
        int shown = 0, wordIndex, letterIndex;
        // The level's three 3-letter words each allow hints on their first two letters only, so
        // the loop ends after 3 × 2 = 6.
        while (NewPhone.State.ShowLetter(out wordIndex, out letterIndex))
        {
            Assert.True(letterIndex < NewPhone.Words[wordIndex].Length - 1);
            shown++;
        }
        Assert.Equal(6, shown);
    }

    [Fact]
    public void ShufflePutsTheSameLettersInOtherPlaces()
    {
        NewPhone.Start();
        NewPhone.Play();
        // Lists each letter with its position, ordered by position, so any move of a letter
        // changes the string.
        Func<string> places = () => string.Join(" ", GameObject.Find("pnlBoard").GetComponentsInChildren<Transform>().Where(t => t.tag == "Letter")
            .OrderBy(t => t.localPosition.x).ThenBy(t => t.localPosition.y).Select(t => t.GetComponentInChildren<Text>().text + t.localPosition));
        string before = places();
        string after = before;
        // Up to ten shuffles are tried, since one may give back the same layout, and each must
        // keep three letters.
        for (int i = 0; i < 10 && after == before; i++)
        {
            NewPhone.Tap("btnShuffleLetters");
            after = places();
            Assert.Equal(3, NewPhone.Board().Length);
        }
        Assert.NotEqual(before, after);
        // The uppercase characters of the listing are the letters, and sorted they must equal the
        // board.
        Assert.Equal(string.Concat(before.Where(char.IsUpper).OrderBy(c => c)), NewPhone.Board());
    }

    [Fact]
    public void AnUnknownWordTriedTwiceCanBeReported()
    {
        NewPhone.Start();
        NewPhone.Play();
        NewPhone.Drag("AET");
        Assert.Null(GameHost.Popup());
        // The first try of an unknown word shows nothing; the second offers to report it, which
        // logs a design event.
        NewPhone.Drag("AET");
        Assert.Equal("MissingWordPopup", GameHost.Popup());
        Assert.Equal("AET", NewPhone.Text("Word"));
        NewPhone.Tap("btnConfirmMissingWord");
        Assert.Contains("Design:General:Missing Word:English:AET", GameAnalytics.Events);
    }

    [Fact]
    public void TheHundredthWordUnlocksAnAchievement()
    {
        NewPhone.Start();
        NewPhone.Play();
        // 99 placeholders plus ATE make 100 found words, and the achievement pays 25 coins.
        NewPhone.State.GameStateByLanguage.WordFoundStates.AddRange(Enumerable.Repeat("WORD", 99));
        NewPhone.Drag("ATE");
        Assert.Equal("AchievementCompletedPopup", GameHost.Popup());
        Assert.Equal("You found 100 words!", NewPhone.Text("lblMessage2"));
        Assert.Contains(AchievementsConsts.OneHundred, NewPhone.State.GameState.AchievementsDone);
        NewPhone.Tap("btnGetAchievementCoins");
        Assert.Equal(225, NewPhone.State.GameState.CurrentCoins);
    }

    [Fact]
    public void DailyRewardOnALaterDay()
    {
        NewPhone.Start();
        NewPhone.State.GameState.FirstTimeShowHelpDone = true;
        NewPhone.State.GameState.LastDateAndTimeAskSuperOfferPack = DateTime.Now.Ticks;
        // Day 2 taken yesterday makes day 3 today's box, the only one with an active TodayRibbon,
        // and its reward gives 225.
        NewPhone.State.GameState.LastDailyRewardDay = 2;
        NewPhone.State.GameState.LastDailyRewardDate = DateTime.Today.AddDays(-1).Ticks;
        NewPhone.Tap("btnPlay");
        Assert.Equal("FirstWeekDailyRewardPopup", GameHost.Popup());
        Assert.Equal(new[] { "pnlDay3" }, GameObject.FindGameObjectsWithTag("RewardBox").Where(b => UtilityScript.FindGameObject(b, "TodayRibbon").activeSelf).Select(b => b.name));
        NewPhone.Tap("btnGetDailyReward");
        Assert.Equal(225, NewPhone.State.GameState.CurrentCoins);

        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        NewPhone.Tap("btnPlay");
        // The reward is not offered twice on one day.
        Assert.Null(GameHost.Popup());
    }

    [Fact]
    public void SettingsChangeSoundNotificationsLanguageAndOpenLinks()
    {
        NewPhone.Start();
        NewPhone.Play();
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnSound");
        NewPhone.Tap("btnNotifications");
        NewPhone.Tap("btnShowDemoVideo");
        NewPhone.Tap("btnPrivacyPolicy");
        // The demo video and the privacy policy each open one link.
        Assert.Equal(2, Application.OpenedUrls.Count);
        NewPhone.Tap("btnShowHelp");
        Assert.Equal("HelpPopup", GameHost.Popup());
        NewPhone.Tap("btnCloseHelp");
        NewPhone.Tap("btnLanguage");
        NewPhone.Tap("btnItalian");
        // Switching to Italian reloads the board and texts; the daily reward and super offer
        // popups then appear and are dismissed.
        Assert.Equal("AENP", NewPhone.Board());
        Assert.Equal("Livello", NewPhone.State.GetText("lblLevel"));
        NewPhone.Tap("btnGetDailyReward");
        NewPhone.Tap("btnCloseAskSuperOfferPack");
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        Assert.Equal("MainScreen", Player.SceneName);

        GameHost.Start();
        // Sound, notifications and language settings survive a restart.
        Assert.False(NewPhone.State.GameState.SoundEnabled);
        Assert.False(NewPhone.State.GameState.NotificationsEnabled);
        Assert.Equal(SystemLanguage.Italian, NewPhone.State.GameState.CurrentLanguage);
    }

    [Fact]
    public void ContinueFromTheInstantGame()
    {
        string data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Italian|3|340"));
        // hc is the uppercase hex MD5 of the Base64 data's ASCII bytes.
        string hc = string.Concat(MD5.HashData(Encoding.ASCII.GetBytes(data)).Select(b => b.ToString("X2")));
        NewPhone.Start();
        Phone.Extras["data"] = data;
        // With the first hex digit set to 0, the data is ignored: the phone stays in English with
        // 200 coins.
        Phone.Extras["hc"] = "0" + hc.Substring(1);
        GameHost.Start();
        Assert.Equal(SystemLanguage.English, NewPhone.State.GameState.CurrentLanguage);
        Assert.Equal(200, NewPhone.State.GameState.CurrentCoins);

        NewPhone.Start();
        Phone.Extras["data"] = data;
        Phone.Extras["hc"] = hc;
        GameHost.Start();
        // A matching hash applies the data: 340 coins, and the level field 3 shows as level 4.
        Assert.Equal(340, NewPhone.State.GameState.CurrentCoins);
        NewPhone.Play();
        Assert.Equal("4", NewPhone.Text("LabelLevel"));
        Assert.Equal("AELLST", NewPhone.Board());
        NewPhone.Drag("SALE");
        // A word found in the continued game survives a restart.
        GameHost.Start();
        Assert.True(NewPhone.Found("SALE"));
    }
}
