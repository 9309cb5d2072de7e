using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// One AdMob banner; BannerId is set from the config.
/// </summary>
public class GoogleAdsBanner : MonoBehaviour
{
    public string BannerId;

    public void ShowBanner()
    {
        BannerView banner = new BannerView(BannerId, AdSize.Banner, AdPosition.Bottom);
        banner.LoadAd(new AdRequest());
    }
}
