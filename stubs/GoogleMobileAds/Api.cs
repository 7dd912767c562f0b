// Stand-in for GoogleMobileAds.Api: a banner and an interstitial that are ready after LoadAd; showing closes at once.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Top }

    public class BannerView
    {
        readonly string id;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { id = adUnitId; }
        public void LoadAd(AdRequest request) { Debug.Log("[ad] banner loaded " + id); }
        public void Show() { Debug.Log("[ad] banner shown"); }
        public void Hide() { Debug.Log("[ad] banner hidden"); }
    }

    public class InterstitialAd
    {
        readonly string id;
        bool loaded;
        public event EventHandler<EventArgs> OnAdClosed;
        public InterstitialAd(string adUnitId) { id = adUnitId; }
        /// <summary>
        /// LoadAd marks the ad ready at once; the Google Mobile Ads SDK loads over the network, and
        /// IsLoaded stays false until that finishes.
        /// </summary>
        public void LoadAd(AdRequest request) { loaded = true; Debug.Log("[ad] interstitial loaded " + id); }
        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Debug.Log("[ad] interstitial shown and closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
