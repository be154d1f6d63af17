/*
 * Keeps one object alive across scenes that, from Awake, starts Unity IAP with eight products,
 * loads a banner, an interstitial and a rewarded video, and registers the "reminder" Android
 * notification channel. Completed purchases and rewarded videos credit coins or set flags on
 * GameStateScript.Instance.GameState, save it, send analytics through AnalyticsWrapper and refresh
 * the scene's "Controller" display. The banner and interstitials are suppressed while RemoveAds is
 * set. Interstitials also wait a minimum interval, and a closed rewarded video triggers the next
 * load. Awake already reads GameState.RemoveAds, so GameStateScript.Instance and its GameState
 * must exist before this object wakes.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;
using Unity.Notifications.Android;
using Assets.Scripts.General;

/// <summary>
/// Kept across scenes like GameStateScript: analytics start, the store, ads, share and the reminder
/// notification.
/// </summary>
public class SingletonController : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Each ID is registered in Awake and matched in ProcessPurchase, so a new product needs both
    /// places. The strings must equal the product IDs set up in the store.
    /// </summary>
    public const string kProductIDSmallPackCoins = "small_pack_coins";
    public const string kProductIDMediumPackCoins = "medium_pack_coins";
    public const string kProductIDLargePackCoins = "large_pack_coins";
    public const string kProductIDXLargePackCoins = "xlarge_pack_coins";
    public const string kProductIDXXLargePackCoins = "xxlarge_pack_coins";
    public const string kProductIDOfferPackCoins = "offer_pack_coins";
    public const string kProductIDSmallPackOfferPackCoins = "small_pack_offer_pack_coins";
    public const string kProductIDRemoveAds = "remove_ads";

    private const string BANNER_AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000001";
    private const string INTERSTITIAL_AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000002";
    private const string REWARDED_VIDEO_AD_UNIT_ID = "ca-app-pub-0000000000000000/0000000003";

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves and leave it unchanged.
    /// </summary>
    private static SingletonController instance;

    /// <summary>
    /// Null until Unity IAP calls OnInitialized; BuyProductID refuses to buy while it is null.
    /// </summary>
    private IStoreController storeController;
    private BannerView bannerView;
    private InterstitialAd interstitial;
    /// <summary>
    /// Starting at MinValue makes the elapsed time huge, so the interval never holds back the first
    /// interstitial.
    /// </summary>
    private DateTime lastInterstitialDateAndTime = DateTime.MinValue;
    /// <summary>
    /// Set by ShowRewardBasedVideo and sent as the item ID of the reward's resource event.
    /// </summary>
    private string rewardedVideoPlacement;

    /// <summary>
    /// Chooses the cart type of the business event: "Shop Automatic" when true, "Shop" otherwise.
    /// </summary>
    public bool ShopPopupAutomatic;

    /// <summary>
    /// Raised from Update on every frame while a video is loaded and someone is subscribed, not
    /// once per load.
    /// </summary>
    public event EventHandler<EventArgs> OnRewardedVideoLoaded;

    /// <summary>
    /// Null until the first Awake runs.
    /// </summary>
    public static SingletonController Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Asks the shared rewarded-video object on each read; nothing is cached.
    /// </summary>
    public bool RewardedVideoAvailable
    {
        get
        {
            return RewardBasedVideoAd.Instance.IsLoaded();
        }
    }

    /// <summary>
    /// The first instance keeps itself across scenes. A duplicate is destroyed and returns at once,
    /// because Destroy only takes effect at the end of the frame; without the return, the rest of
    /// Awake would start the store again and add a second pair of ad handlers.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDSmallPackCoins, ProductType.Consumable);
        builder.AddProduct(kProductIDMediumPackCoins, ProductType.Consumable);
        builder.AddProduct(kProductIDLargePackCoins, ProductType.Consumable);
        builder.AddProduct(kProductIDXLargePackCoins, ProductType.Consumable);
        builder.AddProduct(kProductIDXXLargePackCoins, ProductType.Consumable);
        // The offer pack is non-consumable, so it can be bought once, and ProcessPurchase also
        // sets OfferPackDone for it; remove_ads is the only other non-consumable.
        builder.AddProduct(kProductIDOfferPackCoins, ProductType.NonConsumable);
        builder.AddProduct(kProductIDSmallPackOfferPackCoins, ProductType.Consumable);
        builder.AddProduct(kProductIDRemoveAds, ProductType.NonConsumable);
        // Initialization finishes later: Unity IAP calls OnInitialized or OnInitializeFailed, and
        // until then BuyProductID only logs.
        UnityPurchasing.Initialize(this, builder);

        // The banner is loaded here; ShowHideBanner decides later whether it is visible.
        this.bannerView = new BannerView(BANNER_AD_UNIT_ID);
        this.bannerView.LoadAd(new AdRequest.Builder().Build());
        // RewardBasedVideoAd.Instance is shared, so these handlers are removed again in OnDestroy.
        RewardBasedVideoAd.Instance.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        RewardBasedVideoAd.Instance.OnAdClosed += this.HandleRewardBasedVideoClosed;
        this.RequestInterstitialIfNeeded();
        this.RequestRewardBasedVideoIfNeeded();
        // The channel ID "reminder" must match the one SetDelayedNotification sends to.
        AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel("reminder", "Reminder", "Reminds to come back and play", Importance.Default));
    }

    private void Update()
    {
        // The SDK loads in the background; listeners hear of a loaded video on the main thread.
        if (this.OnRewardedVideoLoaded != null && this.RewardedVideoAvailable)
        {
            this.OnRewardedVideoLoaded(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only the kept instance subscribed, so only it unsubscribes; duplicates return from Awake
    /// before subscribing.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            RewardBasedVideoAd.Instance.OnAdRewarded -= this.HandleRewardBasedVideoRewarded;
            RewardBasedVideoAd.Instance.OnAdClosed -= this.HandleRewardBasedVideoClosed;
        }
    }

    /// <summary>
    /// Reads the GoogleAnalyticsV4 component on this same GameObject; UtilityScript.CheckConsent
    /// calls this when the location is outside the EEA.
    /// </summary>
    public void InitializeGameAnalytics()
    {
        AnalyticsWrapper.Initialize(this.GetComponent<GoogleAnalyticsV4>());
    }

    /// <summary>
    /// The flag is set and saved before the event is sent, so only the first call for a saved state
    /// reports. With no GameState loaded, nothing happens.
    /// </summary>
    public void ReportFirstInterationIfNeeded(string action)
    {
        if (GameStateScript.Instance.GameState != null && !GameStateScript.Instance.GameState.FirstInterationDone)
        {
            GameStateScript.Instance.GameState.FirstInterationDone = true;
            GameStateScript.Instance.SaveGameState();
            AnalyticsWrapper.NewDesignEvent(string.Format("General:Game:First Interation:{0}", action));
        }
    }

    /// <summary>
    /// Sends the current language as the first progression level, the level name as the second, and
    /// the current coins as the score.
    /// </summary>
    public void ReportLevelStarted(int nLevel)
    {
        AnalyticsWrapper.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, GameStateScript.Instance.GameState.CurrentLanguage.ToString(),
            GameStateScript.Instance.GameStateByLanguage.LevelName, GameStateScript.Instance.GameState.CurrentCoins);
    }

    /// <summary>
    /// Any language other than Italian, German, French or Spanish, English included, gets the
    /// English leaderboard.
    /// </summary>
    public string GetLeaderboardId()
    {
        switch (GameStateScript.Instance.GameState.CurrentLanguage)
        {
            case SystemLanguage.Italian:
                return "leaderboard_levels_italian";
            case SystemLanguage.German:
                return "leaderboard_levels_german";
            case SystemLanguage.French:
                return "leaderboard_levels_french";
            case SystemLanguage.Spanish:
                return "leaderboard_levels_spanish";
            default:
                return "leaderboard_levels_english";
        }
    }

    /// <summary>
    /// Before the store is initialized, for an unknown ID, or for a product not available to
    /// purchase, this only logs. Otherwise the result arrives later through ProcessPurchase or
    /// OnPurchaseFailed.
    /// </summary>
    public void BuyProductID(string productId)
    {
        Product product = this.storeController != null ? this.storeController.products.WithID(productId) : null;
        if (product != null && product.availableToPurchase)
        {
            Debug.Log("Purchasing product " + productId);
            this.storeController.InitiatePurchase(product);
        }
        else
        {
            Debug.Log("BuyProductID: FAIL. Not purchasing product " + productId);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Example: "large_pack_coins" adds 750 coins, saves, and sends a business event with item type
    /// "Coins" plus a 750-coin resource event. "remove_ads" adds 0 coins, sets RemoveAds, hides the
    /// banner, and its business event says "Remove Ads".
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        string productId = product.definition.id;
        int coins = 0;
        // An ID not listed here leaves coins at 0.
        switch (productId)
        {
            case kProductIDSmallPackCoins: coins = 100; break;
            case kProductIDMediumPackCoins: coins = 300; break;
            case kProductIDLargePackCoins: coins = 750; break;
            case kProductIDXLargePackCoins: coins = 1500; break;
            case kProductIDXXLargePackCoins: coins = 4000; break;
            case kProductIDOfferPackCoins: coins = 750; break;
            case kProductIDSmallPackOfferPackCoins: coins = 1000; break;
        }
        if (productId == kProductIDRemoveAds)
        {
            GameStateScript.Instance.GameState.RemoveAds = true;
            this.ShowHideBanner(false);
        }
        if (productId == kProductIDOfferPackCoins)
        {
            GameStateScript.Instance.GameState.OfferPackDone = true;
        }
        GameStateScript.Instance.GameState.CurrentCoins += coins;
        // Saving happens before Complete is returned, since Complete tells the store the purchase
        // is finished and it is not delivered again.
        GameStateScript.Instance.SaveGameState();
        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}', {1} coins", productId, coins));

        // The price is sent in hundredths, truncated: a localized price of 4.99 gives 499.
        int amount = (int)(product.metadata.localizedPrice * 100);
        // The item type is "Remove Ads" for any product that grants no coins.
        AnalyticsWrapper.NewBusinessEventGooglePlay(product.metadata.isoCurrencyCode, amount, coins > 0 ? "Coins" : "Remove Ads", productId,
            this.ShopPopupAutomatic ? "Shop Automatic" : "Shop", product.receipt, null);
        if (coins > 0)
        {
            AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", coins, "Purchase", productId);
        }
        this.RefreshCoins();
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.id, failureReason));
    }

    /// <summary>
    /// Finds the scene object named "Controller". In a scene without one, or without a
    /// BaseController on it, nothing is refreshed and no sound plays.
    /// </summary>
    private void RefreshCoins()
    {
        GameObject controllerObject = GameObject.Find("Controller");
        BaseController controller = controllerObject != null ? controllerObject.GetComponent<BaseController>() : null;
        if (controller != null)
        {
            controller.PlayEarnCoinSound();
            controller.RefreshLevelAndCoins();
        }
    }

    /// <summary>
    /// RemoveAds wins over show: while it is set, the banner is hidden whatever is asked.
    /// </summary>
    public void ShowHideBanner(bool show)
    {
        if (show && !GameStateScript.Instance.GameState.RemoveAds)
        {
            this.bannerView.Show();
        }
        else
        {
            this.bannerView.Hide();
        }
    }

    /// <summary>
    /// A new interstitial is created only when there is none or the current one is not loaded.
    /// While RemoveAds is set, nothing is loaded.
    /// </summary>
    public void RequestInterstitialIfNeeded()
    {
        if (!GameStateScript.Instance.GameState.RemoveAds && (this.interstitial == null || !this.interstitial.IsLoaded()))
        {
            this.interstitial = new InterstitialAd(INTERSTITIAL_AD_UNIT_ID);
            this.interstitial.LoadAd(new AdRequest.Builder().Build());
        }
    }

    /// <summary>
    /// Does nothing unless RemoveAds is off, an interstitial is loaded, and at least
    /// TIME_BETWEEN_INTERSTITIALS has passed since the last one was shown. It loads no replacement,
    /// so RequestInterstitialIfNeeded has to be called again.
    /// </summary>
    public void MaybeShowInterstitial()
    {
        if (!GameStateScript.Instance.GameState.RemoveAds
            && this.interstitial != null && this.interstitial.IsLoaded()
            && DateTime.Now.Subtract(this.lastInterstitialDateAndTime) >= GameStateScript.TIME_BETWEEN_INTERSTITIALS)
        {
            // The time is taken when the ad is shown, so the interval counts from showing, not
            // from closing.
            this.lastInterstitialDateAndTime = DateTime.Now;
            this.interstitial.Show();
        }
    }

    /// <summary>
    /// Skips loading while a video is already loaded, so repeated calls don't replace it.
    /// </summary>
    public void RequestRewardBasedVideoIfNeeded()
    {
        if (!RewardBasedVideoAd.Instance.IsLoaded())
        {
            RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), REWARDED_VIDEO_AD_UNIT_ID);
        }
    }

    /// <summary>
    /// The placement is kept even when no video is loaded; then nothing is shown and no reward
    /// follows.
    /// </summary>
    public void ShowRewardBasedVideo(string placement)
    {
        this.rewardedVideoPlacement = placement;
        if (RewardBasedVideoAd.Instance.IsLoaded())
        {
            RewardBasedVideoAd.Instance.Show();
        }
    }

    /// <summary>
    /// Runs when the ad SDK grants the reward. It credits FREE_COINS_EARNED_REWARDED_VIDEO coins,
    /// counts the video, stores the time as ticks and saves. It then reports the coins with the
    /// placement from ShowRewardBasedVideo and refreshes the display.
    /// </summary>
    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        GameStateScript.Instance.GameState.CurrentCoins += GameStateScript.FREE_COINS_EARNED_REWARDED_VIDEO;
        GameStateScript.Instance.GameState.CountRewardedVideos++;
        GameStateScript.Instance.GameState.LastRewardedVideoDateAndTime = DateTime.Now.Ticks;
        GameStateScript.Instance.SaveGameState();
        AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", GameStateScript.FREE_COINS_EARNED_REWARDED_VIDEO, "Rewarded Video", this.rewardedVideoPlacement);
        this.RefreshCoins();
    }

    /// <summary>
    /// Loading the next video once this one closes keeps one ready for the next
    /// ShowRewardBasedVideo.
    /// </summary>
    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        this.RequestRewardBasedVideoIfNeeded();
    }

    /// <summary>
    /// True only when all three hold: coins are below MaxCoinsForSuggestion, at least
    /// TIME_STUCK_IN_SECONDS have passed since the last correct word (stored as ticks), and no
    /// suggestion is recorded for the current level. This method does not record one itself.
    /// </summary>
    public bool ShouldSuggestRewardedVideo()
    {
        return GameStateScript.Instance.GameState.CurrentCoins < GameStateScript.MaxCoinsForSuggestion
            && DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastCorrectWordDateAndTime)).TotalSeconds >= GameStateScript.TIME_STUCK_IN_SECONDS
            && GameStateScript.Instance.GameState.LastLevelSuggestRewardedVideo != GameStateScript.Instance.GameStateByLanguage.CurrentLevelIndex;
    }

    /// <summary>
    /// Sends the text and the URL as one string joined by a space.
    /// </summary>
    public void ShareTextAndUrl(string text, string url)
    {
        new NativeShare().SetText(text + " " + url).Share();
    }

    public void ShareScreenshotWithText(string text)
    {
        // A bare file name makes CaptureScreenshot write into Application.persistentDataPath on
        // mobile platforms, matching filePath.
        string fileName = "screenshot.png";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        // The old screenshot is deleted first so the wait below can't pick up the previous file;
        // File.Delete does not throw when the file is missing.
        File.Delete(filePath);
        ScreenCapture.CaptureScreenshot(fileName);
        StartCoroutine(this.ShareScreenshotWhenWritten(filePath, text));
    }

    /// <summary>
    /// Checks once per frame and shares as soon as the file exists, for as many frames as that
    /// takes.
    /// </summary>
    private IEnumerator ShareScreenshotWhenWritten(string filePath, string text)
    {
        // The screenshot is written at the end of the frame.
        while (!File.Exists(filePath))
        {
            yield return null;
        }
        new NativeShare().AddFile(filePath).SetText(text).Share();
    }

    /// <summary>
    /// Cancelling first leaves at most one reminder scheduled, and with notifications off the call
    /// only cancels. Example: calling this twice keeps just the second reminder, due
    /// TIME_BETWEEN_NOTIFICATIONS after that call.
    /// </summary>
    public void SetDelayedNotification()
    {
        AndroidNotificationCenter.CancelAllScheduledNotifications();
        if (GameStateScript.Instance.GameState.NotificationsEnabled)
        {
            AndroidNotification notification = new AndroidNotification();
            notification.Title = GameStateScript.Instance.GetText("msgNotificationTitle");
            notification.Text = GameStateScript.Instance.GetText("msgNotificationText");
            notification.FireTime = DateTime.Now.Add(GameStateScript.TIME_BETWEEN_NOTIFICATIONS);
            AndroidNotificationCenter.SendNotification(notification, "reminder");
        }
    }
}
