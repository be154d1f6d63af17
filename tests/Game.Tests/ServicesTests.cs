/*
 * Tests of consent, analytics, ads, purchases, offers, sharing and reminders, each checked through
 * the fake services that NewPhone.Start empties. In these runs the game starts with 200 coins.
 * CompleteLevel finds every word of the current level wherever a test needs the level-completed
 * popup.
 */
using System;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    static void CompleteLevel()
    {
        foreach (string word in NewPhone.Words) NewPhone.Drag(word);
    }

    [Fact]
    public void ConsentAcceptedStartsAnalyticsAndRejectedDoesNot()
    {
        // Requesting location in the EEA or unknown makes the game ask for consent on start.
        NewPhone.Start(askConsent: true);
        Assert.Equal("ConsentPopup1", GameHost.Popup());
        NewPhone.Tap("btnCloseConsentPopup1");
        Assert.Equal("ConsentPopup2", GameHost.Popup());
        NewPhone.Tap("btnAcceptAndContinue");
        Assert.Null(GameHost.Popup());
        Assert.True(NewPhone.State.GameState.PrivacyPolicyAccepted);
        NewPhone.Play();
        CompleteLevel();
        // Events are recorded only once consent is accepted; the second phone, which rejects,
        // records none.
        Assert.Contains("Progression:Start:English:Level 0001:200", GameAnalytics.Events);
        Assert.Contains("Progression:Complete:English:Level 0001:200", GameAnalytics.Events);
        GameHost.Start();
        // A restart does not ask again in either case.
        Assert.Null(GameHost.Popup());

        NewPhone.Start(askConsent: true);
        NewPhone.Tap("btnCloseConsentPopup1");
        NewPhone.Tap("btnRejectAndContinue");
        NewPhone.Play();
        CompleteLevel();
        Assert.Empty(GameAnalytics.Events);
        GameHost.Start();
        Assert.Null(GameHost.Popup());
        Assert.True(NewPhone.State.GameState.ConsentDone);
        Assert.False(NewPhone.State.GameState.PrivacyPolicyAccepted);
    }

    [Fact]
    public void RewardedVideosPayCoins()
    {
        NewPhone.Start();
        NewPhone.Play();
        Player.Run(5);
        NewPhone.Tap("btnShowRewardedVideoGM");
        // One rewarded video adds 25 to the 200 start coins, and a second one after the level
        // gives 250.
        Assert.Equal(225, NewPhone.State.GameState.CurrentCoins);
        Assert.Equal(1, NewPhone.State.GameState.CountRewardedVideos);
        Assert.Equal("225", NewPhone.Text("LabelCoins"));
        CompleteLevel();
        NewPhone.Tap("btnShowVideoRewarded");
        Assert.Equal(250, NewPhone.State.GameState.CurrentCoins);

        // A daily reward last taken yesterday brings the reward popup on the next Play, and
        // collecting it with the bonus adds 15 + 25.
        NewPhone.State.GameState.LastDailyRewardDate = DateTime.Today.AddDays(-1).Ticks;
        NewPhone.Tap("btnNextLevel");
        NewPhone.Tap("btnCloseAskSuperOfferPack");
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        NewPhone.Tap("btnPlay");
        Button bonus = GameObject.Find("btnGetDailyRewardWithBonus").GetComponent<Button>();
        Assert.True(bonus.interactable);
        Assert.Equal("Collect with bonus", bonus.GetComponentInChildren<Text>().text);
        NewPhone.Tap("btnGetDailyRewardWithBonus");
        Assert.Equal(250 + 15 + 25, NewPhone.State.GameState.CurrentCoins);
    }

    [Fact]
    public void InterstitialAtMostEveryTwoMinutesAndBannerUnlessAdsRemoved()
    {
        NewPhone.Start();
        // Asking the super offer just now keeps its popup away after the next level.
        NewPhone.State.GameState.LastDateAndTimeAskSuperOfferPack = DateTime.Now.Ticks;
        NewPhone.Play();
        Assert.Contains("banner shown", MobileAds.Log);
        CompleteLevel();
        NewPhone.Tap("btnNextLevel");
        CompleteLevel();
        NewPhone.Tap("btnNextLevel");
        // Two levels in quick succession yield one interstitial, since the clock has not passed
        // two minutes.
        Assert.Single(MobileAds.Log, "interstitial shown");

        NewPhone.Start();
        // With ads removed, neither a banner nor an interstitial is logged.
        NewPhone.State.GameState.RemoveAds = true;
        NewPhone.State.GameState.LastDateAndTimeAskSuperOfferPack = DateTime.Now.Ticks;
        NewPhone.Play();
        CompleteLevel();
        NewPhone.Tap("btnNextLevel");
        Assert.DoesNotContain("interstitial shown", MobileAds.Log);
        Assert.DoesNotContain("banner shown", MobileAds.Log);
    }

    [Fact]
    public void ShopPaysOnlyWhatTheStorePaid()
    {
        NewPhone.Start();
        NewPhone.Tap("btnOpenShop");
        NewPhone.Tap("btnMediumPack");
        // An unpaid purchase leaves no popup and the coins at 200.
        Assert.Null(GameHost.Popup());
        Assert.Equal(200, NewPhone.State.GameState.CurrentCoins);

        // Only the next purchase is paid; the medium pack then raises coins from 200 to 500 and
        // logs a business event in EUR with amount 99.
        UnityPurchasing.PayNextPurchase();
        NewPhone.Tap("btnOpenShop");
        NewPhone.Tap("btnMediumPack");
        Assert.Equal(500, NewPhone.State.GameState.CurrentCoins);
        Assert.Equal("500", NewPhone.Text("LabelCoins"));
        Assert.Contains(GameAnalytics.Events, e => e.StartsWith("Business:EUR:99:Coins:" + SingletonController.kProductIDMediumPackCoins + ":Shop"));

        UnityPurchasing.PayNextPurchase();
        NewPhone.Tap("btnOpenShop");
        NewPhone.Tap("btnRemoveAds");
        Assert.True(NewPhone.State.GameState.RemoveAds);
        // Removing ads hides the banner, and its shop panel disappears.
        Assert.Equal("banner hidden", MobileAds.Log.Last());
        UnityPurchasing.PayNextPurchase();
        NewPhone.Tap("btnOpenShop");
        Assert.Null(GameObject.Find("pnlRemoveAds"));
        NewPhone.Tap("btnOfferPack");
        // Once the offer pack is done, its panel is gone while the large pack stays.
        Assert.True(NewPhone.State.GameState.OfferPackDone);
        NewPhone.Tap("btnOpenShop");
        Assert.NotNull(GameObject.Find("pnlLargePack"));
        Assert.Null(GameObject.Find("pnlOfferPack"));
    }

    [Fact]
    public void SuperOfferPackIsAskedAtMostOnceAnHour()
    {
        NewPhone.Start();
        // With help done and today's reward taken, the super offer is the only popup on Play, and
        // a second Play soon after shows none.
        NewPhone.State.GameState.FirstTimeShowHelpDone = true;
        NewPhone.State.GameState.LastDailyRewardDate = DateTime.Today.Ticks;
        NewPhone.Tap("btnPlay");
        Assert.Equal("AskSuperOfferPackPopup", GameHost.Popup());
        Assert.Equal("90% discount", NewPhone.Text("lblDiscountPercentage"));
        NewPhone.Tap("btnCloseAskSuperOfferPack");
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        NewPhone.Tap("btnPlay");
        Assert.Null(GameHost.Popup());
    }

    [Fact]
    public void ShareTheLinkAndAskAFriend()
    {
        NewPhone.Start();
        NewPhone.Tap("btnShare");
        Assert.Equal("Play this word game with me! https://app-store.example/?store_name=demo-store", NativeShare.Shared.Single());
        NewPhone.Play();
        NewPhone.Tap("btnAskFriend");
        // The shared text names the screenshot path in the data folder, in brackets.
        string screenshot = Path.Combine(Application.persistentDataPath, "screenshot.png");
        Assert.Equal("Can you help me find this word? [" + screenshot + "]", NativeShare.Shared.Last());
    }

    [Fact]
    public void OpeningALevelSchedulesOneReminderUnlessNotificationsAreOff()
    {
        NewPhone.Start();
        NewPhone.Play();
        AndroidNotification reminder = AndroidNotificationCenter.Scheduled.Values.Single();
        // The reminder is set 12 hours ahead; the lower bound allows for the time elapsed since
        // scheduling.
        Assert.InRange((reminder.FireTime - DateTime.Now).TotalHours, 11.9, 12);
        Assert.Equal("Come back and play", reminder.Title);

        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnNotifications");
        NewPhone.Tap("btnCloseSettings");
        CompleteLevel();
        NewPhone.Tap("btnNextLevel");
        // Empty means the reminder set earlier is cancelled too, not only that no new one was
        // added.
        Assert.Empty(AndroidNotificationCenter.Scheduled);
    }
}
