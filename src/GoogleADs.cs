using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// AdMob ads: the player banner and the interstitial. Their ids come from the downloaded config.
/// </summary>
public class GoogleADs : MonoBehaviour
{
    public GoogleAdsBanner _GoogleAdsPlayer;
    public string InterstitialId;

    public void RequestInterstitial()
    {
        InterstitialAd interstitial = new InterstitialAd(InterstitialId);
        interstitial.LoadAd(new AdRequest());
    }
}
