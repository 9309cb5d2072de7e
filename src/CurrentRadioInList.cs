/*
 * A list row for the current radio station. UpdateData binds the row to Manager's shared player
 * and fills in the icon, station name, track text and like colour; it also hooks the shared
 * player's audio-start event. The play/stop button starts or stops Manager._simplePlayer depending
 * on _RadioPlayer.isAudioPlaying. The panel button shows a banner, records the player panel as the
 * last menu and refreshes the full Player view. Likes are stored as PlayerPrefs keys named after
 * the station, and Player also calls Like here, so both views share one like state.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Radio;
using Crosstales.Radio.Model;

public class CurrentRadioInList : MonoBehaviour
{

    public Image Icon;
    public Text Name;
    public Text Description;
    public Button LikeButton;
    public Button StartStop;
    public Button PanelPlayerB;
    public GameObject PanelPlayer;
    public RadioPlayer _RadioPlayer;
    public BaseManager Manager;

    public Sprite PlaySprite;
    public Sprite StopSprite;
    // Use this for initialization
    void Start()
    {
        StartStop.onClick.AddListener(() =>
        {
            PlayStop();
        });
        PanelPlayerB.onClick.AddListener(() =>
       {
           OpenPlayer();
       });
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateData(Sprite sprite)
    {
        // Copies this row's station into the shared player that PlayStop and AutoPlay later start
        // and stop.
        Manager._simplePlayer.CurrentStation = _RadioPlayer.Station;
        // Removed first, so a refresh does not add one more handler.
        Manager._simplePlayer.OnAudioStart -= onAudioStart;
        Manager._simplePlayer.OnAudioStart += onAudioStart;
        Icon.sprite = sprite;
        Name.text = _RadioPlayer.Station.Name;
        // Artist and title are joined by a single space, so "A" and "B" give "A B"; the playback
        // paths use " \n" instead, which puts the title on a second line.
        Description.text = _RadioPlayer.RecordInfo.Artist + " " + _RadioPlayer.RecordInfo.Title;

        // Clearing first keeps repeated UpdateData calls from stacking Like handlers. Two handlers
        // would toggle the like twice per click and leave it unchanged.
        LikeButton.onClick.RemoveAllListeners();
        LikeButton.onClick.AddListener(() =>
        {
            // The station name is read when the button is clicked, not when the handler is added.
            Like(_RadioPlayer.Station.Name, LikeButton);
        });

     
        // A PlayerPrefs key equal to the station name marks it as liked; blue means liked and
        // white means not, the same colours Like uses.
        if (PlayerPrefs.HasKey(_RadioPlayer.Station.Name))
        {
            ColorBlock c = LikeButton.colors;
            c.normalColor = Color.blue;
            c.highlightedColor = Color.blue;
            LikeButton.colors = c;
        }
        else
        {
            ColorBlock c = LikeButton.colors;
            c.normalColor = Color.white;
            c.highlightedColor = Color.white;
            LikeButton.colors = c;
        }

    }

    public void PlayStop()
    {
        // Checks the row's _RadioPlayer state but acts on Manager._simplePlayer. The sprite shows
        // what the next click will do: the Play sprite after stopping, the Stop sprite after
        // starting.
        if (_RadioPlayer.isAudioPlaying)
        {
            StartStop.GetComponent<Image>().sprite = PlaySprite;
            Manager._simplePlayer.Stop();
            Debug.Log("stop");
        }
        else
        {
            StartStop.GetComponent<Image>().sprite = StopSprite;
            Manager._simplePlayer.Play();
            Description.text = _RadioPlayer.RecordInfo.Artist + " \n" + _RadioPlayer.RecordInfo.Title;
            Debug.Log("start");
        }
    }


    public void AutoPlay()
    {
        // Unlike PlayStop, this starts playback without checking isAudioPlaying.
        StartStop.GetComponent<Image>().sprite = StopSprite;
        Manager._simplePlayer.Play();

        Description.text = _RadioPlayer.RecordInfo.Artist + " \n" + _RadioPlayer.RecordInfo.Title;
    }

    public void OnEnable()
    {
        // Subscribes only when both references are set. OnDisable checks the same condition, so
        // each subscribe has a matching unsubscribe.
        if ((_RadioPlayer != null) && (Manager != null))
        {
            _RadioPlayer.OnPlaybackStart += onPlaybackStart;
            _RadioPlayer.OnPlaybackEnd += onPlaybackEnd;
            _RadioPlayer.OnAudioStart += onAudioStart;
            _RadioPlayer.OnBufferingProgressUpdate += onBufferingProgressUpdate;
        }

    }


    private void onPlaybackEnd(RadioStation station)
    {
        Debug.Log("Playback ended");
        StartStop.GetComponent<Image>().sprite = PlaySprite;
    }

    private void onPlaybackStart(RadioStation station)
    {
        StartStop.GetComponent<Image>().sprite = StopSprite;
        Debug.Log("Playback started");
    }

    private void onBufferingProgressUpdate(RadioStation station, float progress)
    {
        // The "0%" format multiplies by 100, so progress 0.42 shows "Buffering: 42%". This text
        // stays until an audio start or Play rewrites it.
        Description.text = "Buffering: " + progress.ToString("0%");
    }

    public void OnDisable()
    {
        if ((_RadioPlayer != null) && (Manager != null))
        {
            _RadioPlayer.OnPlaybackStart -= onPlaybackStart;
            _RadioPlayer.OnPlaybackEnd -= onPlaybackEnd;
            _RadioPlayer.OnAudioStart -= onAudioStart;
            _RadioPlayer.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
        }
    }

    /// <summary>
    /// Can run from both the _RadioPlayer subscription in OnEnable and the shared-player
    /// subscription in UpdateData.
    /// </summary>
    private void onAudioStart(RadioStation station)
    {

        Debug.Log(_RadioPlayer.Station);
        // Uses NextRecordInfo, not RecordInfo, and copies the same text into the full player so
        // both views match.
        Description.text = _RadioPlayer.NextRecordInfo.Artist + " \n" + _RadioPlayer.NextRecordInfo.Title;
        Manager._Player.Description.text = Description.text;
    }


    /// <summary>
    /// Toggles the like: if the key exists, it is deleted and the button turns white; if not,
    /// "true" is stored and the button turns blue. Elsewhere only the key's presence is checked,
    /// never its value. Because the key is the raw station name, stations with the same name share
    /// one like.
    /// </summary>
    public void Like(string name, Button button)
    {



        if (PlayerPrefs.HasKey(name))
        {
            ColorBlock c = button.colors;
            c.normalColor = Color.white;
            c.highlightedColor = Color.white;
            button.colors = c;

            PlayerPrefs.DeleteKey(name);
        }
        else
        {
            ColorBlock c = button.colors;
            c.normalColor = Color.blue;
            c.highlightedColor = Color.blue;
            button.colors = c;
            PlayerPrefs.SetString(name, "true");
        }

    }

    public void DisLike()
    {

    }

    /// <summary>
    /// Shows the banner, adds the player panel to the manager's menu history, then refreshes Player
    /// from the current _RadioPlayer state.
    /// </summary>
    public void OpenPlayer()
    {
        Manager._GoogleADs._GoogleAdsPlayer.ShowBanner();
        Manager.AddLastMenu(PanelPlayer.transform);
        Manager._Player.ActivePlayer();
    }
}
