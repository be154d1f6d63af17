// Stand-in for the mobile ad SDK and its consent part (an ad service, not rebuilt): ads load at
// once, a shown rewarded video rewards and closes. The consent check can't place the phone, so it
// says consent must be asked, unless a test's own call says otherwise.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class Reward : EventArgs { }

    public static class MobileAds
    {
        /// <summary>What the ads did, in order ("banner shown", "interstitial shown", ...).</summary>
        public static List<string> Log = new List<string>();

        internal static void Record(string what)
        {
            Log.Add(what);
            Console.WriteLine("Ad: " + what);
        }
    }

    public class BannerView
    {
        public BannerView(string adUnitId) { }
        public void LoadAd(AdRequest request) { }
        public void Show() { MobileAds.Record("banner shown"); }
        public void Hide() { MobileAds.Record("banner hidden"); }
    }

    public class InterstitialAd
    {
        bool loaded;
        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) { loaded = true; }
        public bool IsLoaded() { return loaded; }
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            MobileAds.Record("interstitial shown");
        }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
        bool loaded;

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId) { loaded = true; }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            MobileAds.Record("rewarded video shown");
            if (OnAdRewarded != null) OnAdRewarded(this, new Reward());
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }

    public static class ConsentInformation
    {
        /// <summary>Whether the phone is in the EEA or can't be placed: it can't here.</summary>
        public static bool IsRequestLocationInEeaOrUnknown = true;

        public static void RequestConsentInfoUpdate(string[] publisherIds, Action<bool> callback) { callback(true); }
    }
}
