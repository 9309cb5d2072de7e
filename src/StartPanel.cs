/*
 * Wires the start screen's buttons. Opening the station panel registers it with the base manager's
 * menu history and requests an interstitial, while the more-apps button only requests an
 * interstitial.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartPanel : MonoBehaviour
{
    public Button StartRadioList;
    public Button Rate;
    public Button MoreApps;
    public GameObject startPanel;
    public GameObject StationPanel;
    private BaseManager _baseManager;
    // Use this for initialization
    void Start()
    {
        StartRadioList.onClick.AddListener(delegate
        {
            OpenStationPanel();
        });
        MoreApps.onClick.AddListener(delegate
        {
            OpenMoreApp();
        });
    }
    void OpenMoreApp()
    {
        _baseManager.AdsRequestInterstitial();
    }
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// This must be called before either button is clicked, since both handlers use the manager.
    /// </summary>
    public void SetBaseManager(BaseManager baseManager)
    {
        _baseManager = baseManager;
    }
    void OpenStationPanel()
    {
        _baseManager.AddLastMenu(StationPanel.transform);

        _baseManager.AdsRequestInterstitial();
    }
    public void OpenStartPanel()
    {
        startPanel.SetActive(true);
        StationPanel.SetActive(false);
    }
}
