using System;
using System.Collections.Generic;
using UnityEngine;
using Crosstales.Radio;

/// <summary>
/// Holds the shared parts the scripts reach through Manager, keeps the back stack of opened panels
/// and, at start, hands itself to the start panel and loads the ad config.
/// </summary>
public class BaseManager : MonoBehaviour
{
    public SimplePlayer _simplePlayer;
    public RadioManager _RadioManager;
    public RadioPlayer _RadioPlayer;
    public Player _Player;
    public CurrentRadioInList _currentRadioInList;
    public GoogleADs _GoogleADs;
    public StartPanel _StartPanel;
    public DownloadConfig _DownloadConfig;
    private List<Transform> lastMenu = new List<Transform>();

    void Start()
    {
        _StartPanel.SetBaseManager(this);
        StartCoroutine(_DownloadConfig.Check(SetConfig));
    }

    /// <summary>
    /// Only the AdMob ids are used; a failed download leaves the ads without ids.
    /// </summary>
    void SetConfig(string json)
    {
        AdConfig config;
        try
        {
            config = JsonUtility.FromJson<AdConfig>(json);
        }
        catch (ArgumentException e)
        {
            Debug.LogWarning("No ad config, the ads have no ids: " + e.Message);
            return;
        }
        _GoogleADs._GoogleAdsPlayer.BannerId = config.Admob_BannerId_Player;
        _GoogleADs.InterstitialId = config.Admob_InterId;
    }

    /// <summary>
    /// Shows the panel and puts it on the back stack.
    /// </summary>
    public void AddLastMenu(Transform menu)
    {
        menu.gameObject.SetActive(true);
        lastMenu.Add(menu);
    }

    public void AdsRequestInterstitial()
    {
        _GoogleADs.RequestInterstitial();
    }
}
