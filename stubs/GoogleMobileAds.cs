// Stand-in for the Google Mobile Ads SDK, written for this project (not the SDK's code): only what
// GoogleADs calls; it logs what it would show and with which ad unit id.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest { }

    public enum AdSize { Banner }

    public enum AdPosition { Bottom }

    public class BannerView
    {
        readonly string adUnitId;
        readonly AdPosition position;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; this.position = position; }
        public void LoadAd(AdRequest request) => Debug.Log("AdMob banner " + adUnitId + " shown at " + position);
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) => Debug.Log("AdMob interstitial " + adUnitId + " requested");
    }
}
