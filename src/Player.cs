/*
 * The full player view for the station held by _RadioPlayer. Start wires play/stop, the volume
 * slider, the mute toggle and a like button that hands off to Manager._currentRadioInList.Like, so
 * both views share one PlayerPrefs key per station name. ActivePlayer is called when the list row
 * opens the panel; it refreshes the sprite, icon, name, track text and like colour. Play and stop
 * go through Manager._simplePlayer, while volume and mute act directly on _RadioPlayer. OnEnable
 * and OnDisable add and remove the buffering-progress handler as a pair.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Radio;
using Crosstales.Radio.Model;


public class Player : MonoBehaviour
{

    public Image Icon;
    public Text Name;
    public Text Description;
    public Button LikeButton;
    public Button StartStop;
    public Toggle Silence;
    public Slider Volume;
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
        // The lambda argument is ignored; ChengeVolume reads Volume.value itself.
        Volume.onValueChanged.AddListener((c) =>
        {
            ChengeVolume();
        });
        Silence.onValueChanged.AddListener((c) =>
        {
            SilenceVolume();
        });

        // Start needs _RadioPlayer.Station to be assigned. The colour set here is applied only
        // once, so ActivePlayer repeats this check each time the panel opens.
        LikeButton.onClick.RemoveAllListeners();
        LikeButton.onClick.AddListener(() =>
        {
            Manager._currentRadioInList.Like(_RadioPlayer.Station.Name, LikeButton);
        });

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

    public void ActivePlayer()
    {
        // The sprite shows the next action: Stop while audio is playing, Play otherwise.
        if (_RadioPlayer.isAudioPlaying)
        {
            StartStop.GetComponent<Image>().sprite = StopSprite;

        }
        else
        {
            StartStop.GetComponent<Image>().sprite = PlaySprite;
        }
        // A null station icon keeps the previous sprite rather than clearing it.
        if (_RadioPlayer.Station.Icon != null)
        {
            Icon.sprite = _RadioPlayer.Station.Icon;
        }


        Name.text = _RadioPlayer.Station.Name;
        Description.text = _RadioPlayer.RecordInfo.Artist + " \n" + _RadioPlayer.RecordInfo.Title;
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

    // Update is called once per frame
    void Update()
    {

    }

    private void PlayStop()
    {
        // The same toggle as the list row's PlayStop, and both drive the same shared player.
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

    private void ChengeVolume()
    {
        _RadioPlayer.ChangeVolume(Volume.value);
    }

    private void SilenceVolume()
    {
        // Unmuting applies the slider's current value, so the volume is restored to wherever the
        // slider now sits.
        if (Silence.isOn)
        {
            _RadioPlayer.Silence();
        }
        else
        {
            _RadioPlayer.ChangeVolume(Volume.value);
        }
    }
    public void OnEnable()
    {


        // Subscribes only to buffering progress, under the same guard OnDisable uses.
        if ((_RadioPlayer != null) && (Manager != null))
        {
            _RadioPlayer.OnBufferingProgressUpdate += onBufferingProgressUpdate;
        }

    }

    private void onAudioStart(RadioStation station)
    {
        Debug.Log(_RadioPlayer.RecordInfo.Artist + " \n" + _RadioPlayer.RecordInfo.Title);
    }

    private void onPlaybackEnd(RadioStation station)
    {
        Debug.Log("Playback ended");
        StartStop.GetComponent<Image>().sprite = PlaySprite;
    }

    private void onPlaybackStart(RadioStation station)
    {
        StartStop.GetComponent<Image>().sprite = StopSprite;
        Description.text = _RadioPlayer.RecordInfo.Artist + " \n" + _RadioPlayer.RecordInfo.Title;
        Debug.Log("Playback started");
    }

    private void onBufferingProgressUpdate(RadioStation station, float progress)
    {
        // Same "0%" formatting as the list row, so 0.05 shows "Buffering: 5%".
        Description.text = "Buffering: " + progress.ToString("0%");
    }

    public void OnDisable()
    {
        if ((_RadioPlayer != null) && (Manager != null))
        {
            _RadioPlayer.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
        }
    }
}
