/// <summary>
/// Serializable ad settings: plain string fields for ad unit IDs, strings choosing the ad source
/// for banner, interstitial and reward slots, plus cross-promotion options.
/// </summary>
[System.Serializable]
public class AdConfig
{
    public string Admob_BannerId;
    public string Admob_BannerId_Player;
    public string Admob_InterId;
    public string Admob_RewardId;
    public string Appotax;
    public string StartApp;
    public string Fb_BannerId;
    public string Fb_InterId;
    public string UnityAds_Id;
    public string Interstital_UsedAds;
    public string Banner_UsedAds;
    public string Reward_UsedAds;
    public Promote CrossPromote;
}
