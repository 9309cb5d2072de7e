/*
 * Builds the radio UI under Content: a genre list drawn from the radio manager's stations, station
 * lists filtered by genre, by name or by PlayerPrefs favorites, and the click handling that sets
 * the player's station and starts playback. Awake fetches the station icon URL list from
 * urlIconStation. Once the provider is ready, the handler added in Start builds the genre panels
 * and downloads genre icons into IconsForGenre. Station panels are RadioStatic components that
 * read from and append to IconsForStations, so an icon downloaded once is reused by later panels.
 * Genre clicks and station clicks share one counter that requests an interstitial ad every
 * CountClickForInterstetial clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crosstales.Radio.Model;
using UnityEngine;
using UnityEngine.UI;

public class RadioList : MonoBehaviour
{
    /// <summary>
    /// Number of counted clicks (station selections and genre filters) after which an interstitial
    /// is requested. The counter is 1 after the first click, so zero or a negative value never
    /// triggers an ad.
    /// </summary>
    public int CountClickForInterstetial;
    enum typeFilter
    {
        none,
        Name,
        Genre

    }
    public BaseManager Manager;
    public Transform Content;
    public GameObject RadioPanel;
    public GameObject GenrePanel;
    public RadioStation radioStation;
    public Crosstales.Radio.RadioPlayer radioPlayer;
    public Crosstales.Radio.Model.RadioFilter Filter;
    /// <summary>
    /// Distinct genre strings of the genre panels now shown. GetGenre uses it to skip duplicates,
    /// and it is cleared whenever Content is rebuilt as a genre or favorites list.
    /// </summary>
    public List<string> Genres;
    /// <summary>
    /// Genre of the latest FilterGenre call, kept so that coming back from favorites can reopen it.
    /// GetGenre clears it when it shows the full genre list.
    /// </summary>
    private string lastGenre;
    [SerializeField]
    public List<IconSation> IconsForStations;
    [SerializeField]
    public List<IconSation> IconsForGenre;
    [SerializeField]
    List<UrlIconSation> list;
    /// <summary>
    /// URL of the JSON, in ListContainer form, that lists station icon URLs; it is fetched in
    /// Awake.
    /// </summary>
    public string urlIconStation=string.Empty;
    /// <summary>
    /// URL of the genre icon JSON, fetched once the radio provider reports ready.
    /// </summary>
    public string urlIconGenre=string.Empty;
    List<GameObject> listGenrePanels;
    public InputField EditorNameFilter;
    public bool isGenre;
    /// <summary>
    /// Set while the favorites list is shown. The next GetGenre call then reopens lastGenre instead
    /// of the genre list, and clears this flag.
    /// </summary>
    public bool isFavorite;
    public List<RadioStation> FavoriteStations;
    /// <summary>
    /// Clicks since the last interstitial request; it is reset to 0 when it reaches
    /// CountClickForInterstetial.
    /// </summary>
    private int CountClickInList;
    /// <summary>
    /// Sprite each station panel shows until a cached, shared or downloaded icon replaces it.
    /// </summary>
    public Sprite DefaultSationSprite;

    void Awake()
    {
       // Running this in Awake puts the request under way before Start subscribes to the provider
       // and before any station panel is built.
       StartCoroutine(loadIconStationJson());

    }
    void Start()
    {
        // Genre panels and genre icons are built only after the provider signals readiness.
        Manager._RadioManager.OnProviderReady += onProviderReady;
        // Ending an edit in the search field runs the name filter, which also hides the search box
        // again.
        EditorNameFilter.onEndEdit.AddListener(delegate (string c)
        {
            SetFilterName(EditorNameFilter);

        });

    }

    public void OpenSearchByName()
    {
        // Shows the parent of the input field, which is the search box that SetFilterName hides
        // again.
        EditorNameFilter.gameObject.transform.parent.gameObject.SetActive(true);
    }

    private void onProviderReady()
    {
        StartCoroutine(LoadGenre());
        StartCoroutine(loadIconGenreJson());
    }

    /// <summary>
    /// Downloads the image at url and stores it as station.Icon, pivoted at the bottom-left. A
    /// failed request or a null station is only logged.
    /// </summary>
    IEnumerator load(RadioStation station, string url)
    {
        var www = new WWW(url);
        yield return www;

        Debug.Log(www.isDone);

        if (string.IsNullOrEmpty(www.error))
        {
            if (station==null)
            {
                Debug.LogWarning("station is null, could not add icon!");
            }
            else
            {
                Texture2D texture = www.texture;
                station.Icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                Debug.Log(station.Name+" OK");
            GameObject iconQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            iconQuad.AddComponent<Image>().sprite = station.Icon;
            }
           
        }
        else
        {
            Debug.LogWarning("Could not load image: " + www.error);
        }
        www.Dispose();
      
    }


    IEnumerator LoadGenre()
    {
        // Polls once a frame until the radio manager is ready, so GetGenre reads Stations only
        // after that.
        while (!Manager._RadioManager.isReady)
        {

            yield return null;
        }
        GetGenre();


    }
    void Update()
    {

    }

    public void LoadRadioList(List<RadioStation> stations)
    {
        // Destroy removes the old panels at the end of this frame, and the new ones are added
        // after them, so only the new list remains on screen the next frame.
        foreach (Transform item in Content)
        {
            Destroy(item.gameObject);
        }
        foreach (RadioStation station in stations)
        {
            GameObject RPanel = Instantiate(RadioPanel);
            RPanel.transform.SetParent(Content);
            RectTransform rt = RPanel.GetComponent<RectTransform>();
            rt.localScale = new Vector3(1f, 1f, 1f);

            // Exact name match against the URL list. The result is null when the station has no
            // entry, and RadioStatic then keeps the default sprite unless it finds a cached or
            // shared icon.
            UrlIconSation urlIconSation = list.Find(x=>x.NameStation==station.Name);
                RadioStatic RS = RPanel.GetComponent<RadioStatic>();
                RS.SetData(station,Manager._RadioPlayer,DefaultSationSprite,this,urlIconSation);

            Button b = RPanel.GetComponent<Button>();
            // The lambda captures this iteration's RS, so each button selects its own panel's
            // station.
            b.onClick.AddListener(() =>
            {
                SelectRadio(RS);
              
            });
        }

    }


     /// <summary>
     /// Counts the click toward the interstitial, records a UniRate event, then sets the player's
     /// station and autoplays it. With CountClickForInterstetial = 3, the third click requests an
     /// ad and resets the counter, so the sixth click requests the next one.
     /// </summary>
     void SelectRadio(RadioStatic radioStatic)
    {
        if (radioStatic != null)
        {
            CountClickInList++;
            if (CountClickInList == CountClickForInterstetial)
            {
                Debug.Log("call interstetial");
                Manager.AdsRequestInterstitial();
                CountClickInList = 0;
            }
            UniRate.Instance.LogEvent(true);
            Debug.Log(UniRate.Instance.eventCount);
            radioStation = radioStatic.GetStation();
            Manager._RadioPlayer.Station = radioStation;
            // Passes the sprite shown right now, so a panel still waiting for its icon hands over
            // the default sprite.
            Manager._currentRadioInList.UpdateData(radioStatic.Icon.sprite);
            Manager._currentRadioInList.AutoPlay();
        }
    }
    public void ReloadStationByGenre()
    {
        // Goes through FilterGenre, so a reload also counts as a click toward the interstitial.
        FilterGenre(lastGenre);
    }
    /// <summary>
    /// Stores the genre for later reloads, counts the click toward the interstitial, and lists the
    /// stations the radio manager returns once the genre is set on its Filter.
    /// </summary>
    public void FilterGenre(string filter)
    {
        Debug.Log(filter);
        lastGenre = filter;
        isGenre = true;
        CountClickInList++;
        if (CountClickInList == CountClickForInterstetial)
        {
            Debug.Log("call interstetial");
            Manager.AdsRequestInterstitial();
            CountClickInList = 0;
        }
        if (Manager != null)
        {
            Manager._RadioManager.Filter.Genres = filter;
            List<RadioStation> stations = Manager._RadioManager.StationsByGenres(false, null);
            Debug.Log(stations[0]);
            LoadRadioList(stations);
        }

    }
    /// <summary>
    /// Same flow as FilterGenre but for the Name field of the manager's filter. It does not count a
    /// click or remember the value.
    /// </summary>
    private void FilterName(string filter)
    {
        Debug.Log(filter);
        if (Manager != null)
        {
            Manager._RadioManager.Filter.Name = filter;
            List<RadioStation> stations = Manager._RadioManager.StationsByName(false, null);
            LoadRadioList(stations);
        }

    }
    /// <summary>
    /// Either returns to the station list of the last genre when coming back from favorites, or
    /// builds one genre panel per distinct Genres string, in the order the stations list them.
    /// Genres are compared as whole strings, so "Rock" and "Rock, Pop" get separate panels.
    /// </summary>
    public void GetGenre()
    {

       Genres.Clear();
        foreach (Transform item in Content)
        {
            Destroy(item.gameObject);
        }
        // Both branches clear isFavorite, so this return path is taken at most once per Favorite
        // call.
        if (isFavorite&&!string.IsNullOrEmpty(lastGenre))
        {
            ReloadStationByGenre();
            isFavorite = false;
        }
        else
        {
            isFavorite = false;
            lastGenre = string.Empty;
            foreach (RadioStation station in Manager._RadioManager.Stations)
            {

                if (!Genres.Contains(station.Genres))
                {
                    Genres.Add(station.Genres);
                    GameObject GPanel = Instantiate(GenrePanel);
                    GPanel.transform.SetParent(Content);
                    RectTransform rt = GPanel.GetComponent<RectTransform>();
                    rt.localScale = new Vector3(1f, 1f, 1f);

                    // Substring match: an icon named "Rock" is taken for the genre "Classic Rock",
                    // and the first match in list order wins. WaitGenreIcon below waits for an
                    // exact name instead.
                    IconSation genreIcon = IconsForGenre.Find(x => station.Genres.Contains(x.NameStation));

                   // The genre prefab must have its icon Image as child 0 and its label Text as
                   // child 1.
                   GPanel.transform.GetChild(1).GetComponent<Text>().text = station.Genres;
                    // Each iteration's station is captured, so each panel filters by its own
                    // genre.
                    GPanel.GetComponent<Button>().onClick.AddListener(delegate {
                        FilterGenre(station.Genres);
                    });
                    if (genreIcon!=null)
                    {
                        GPanel.transform.GetChild(0).GetComponent<Image>().sprite = genreIcon.Icon;
                    }
                    else
                    {
                        // No matching icon yet, so this polls until loadIconGenre adds one with
                        // exactly this name.
                        StartCoroutine(WaitGenreIcon(station.Genres,GPanel.transform.GetChild(0).GetComponent<Image>()));
                    }
                  

                }


            }
        }
       
    }

    /// <summary>
    /// Polls once a frame until IconsForGenre holds an entry whose name equals genre, then sets the
    /// sprite. The null check covers an Image destroyed in the meantime, since a destroyed Unity
    /// object compares equal to null.
    /// </summary>
    IEnumerator WaitGenreIcon(string genre,Image image)
    {
        IconSation iconSation;
        do
        {
           iconSation = IconsForGenre.Find(x => x.NameStation == genre);
            yield return null;
        } while (iconSation == null);
        if (image!=null)
        {
            image.sprite = iconSation.Icon;
        }

    }
    /// <summary>
    /// Same polling for station icons; the sprite is set through the panel's UpdateIcon.
    /// </summary>
    IEnumerator WaitStationIcon(RadioStatic rs, string name)
    {
        IconSation iconSation;
        do
        {
            iconSation = IconsForStations.Find(x => x.NameStation == name);
            yield return null;
        } while (iconSation == null);
        rs.UpdateIcon(iconSation.Icon);
    }
    public void SetFilterName(InputField inf)
    {
       
        FilterName(inf.text);
        EditorNameFilter.gameObject.transform.parent.gameObject.SetActive(false);

    }

    /// <summary>
    /// A station counts as a favorite when PlayerPrefs has any value under a key equal to its name;
    /// the stored value is not read. The result follows the order of the manager's Stations list.
    /// </summary>
    public void GetFavorites()
    {
        FavoriteStations.Clear();
        foreach (RadioStation station in Manager._RadioManager.Stations)
        {
            if (PlayerPrefs.HasKey(station.Name))
            {
                FavoriteStations.Add(station);
            }
        }
    }
    /// <summary>
    /// Rebuilds Content with the favorite stations and sets isFavorite, so the next GetGenre call
    /// goes back to the last chosen genre. Panels are built and wired the same way as in
    /// LoadRadioList.
    /// </summary>
    public void Favorite()
    {
        GetFavorites();
        Genres.Clear();
        isFavorite = true;

        foreach (Transform item in Content)
        {
            Destroy(item.gameObject);
        }
        foreach (RadioStation station in FavoriteStations)
        {

            GameObject RPanel = Instantiate(RadioPanel);
            RPanel.transform.SetParent(Content);
            RectTransform rt = RPanel.GetComponent<RectTransform>();
            rt.localScale = new Vector3(1f, 1f, 1f);

           UrlIconSation urlIconSation = list.Find(x => x.NameStation == station.Name);

            RadioStatic RS = RPanel.GetComponent<RadioStatic>();
            RS.SetData(station, Manager._RadioPlayer, DefaultSationSprite,this, urlIconSation);

            Button b = RPanel.GetComponent<Button>();
            b.onClick.AddListener(() =>
            {
                SelectRadio(RS);

            });
        }
    }
    /// <summary>
    /// Appends one entry per distinct Genres string to list, with the genre as the name and a fixed
    /// URL. It then writes the whole list, including the entries already loaded, to Resources under
    /// Application.dataPath. This also changes the in-memory lookup that panels use.
    /// </summary>
    public void WriteJsonToFile()
    {
        List<string> writtenGenres = new List<string>();
        foreach (var station in Manager._RadioManager.Stations)
        {
            if (!writtenGenres.Contains(station.Genres))
            {
                writtenGenres.Add(station.Genres);
                UrlIconSation iconSation = new UrlIconSation();
                iconSation.NameStation = station.Genres;
                iconSation.UrlIcon = "https://icons.example/test/test/images.jpg";
                list.Add(iconSation);
            }
        }
        ListContainer lc = new ListContainer(list);
        string json = JsonUtility.ToJson(lc, true);
        Debug.Log(json);
        // In the editor Application.dataPath is the project's Assets folder, so the file lands in
        // Assets/Resources.
        System.IO.File.WriteAllText(Application.dataPath + "/Resources/RadioIconGenreJson.json", json);

    }


    /// <summary>
    /// Reads the station URL list from the RadioIconJson Resources asset and replaces list with it.
    /// It then downloads the icons one after another, since each yield waits for its request. Each
    /// success is appended to IconsForStations; each failure is logged and skipped.
    /// </summary>
    IEnumerator loadIcon()
    {
        TextAsset txt = (TextAsset)Resources.Load("RadioIconJson", typeof(TextAsset));
        string content = txt.text;

        ListContainer container = JsonUtility.FromJson<ListContainer>(content);

        list = container.RadioList;

        foreach (UrlIconSation urlIconSation in container.RadioList)
        {
            var www = new WWW(urlIconSation.UrlIcon);
            yield return www;
            Debug.Log(www.isDone);
            if (string.IsNullOrEmpty(www.error))
            {
                    IconSation iconSation = new IconSation();
               
                    iconSation.NameStation = urlIconSation.NameStation;
               
                    Texture2D texture = www.texture;
                    iconSation.Icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                   IconsForStations.Add(iconSation);

            }
            else
            {
                Debug.LogWarning("Could not load image: " + www.error);
            }
            www.Dispose();
        }
        
    }


    /// <summary>
    /// Fetches the genre icon JSON and hands its body to loadIconGenre; a failed request is logged.
    /// </summary>
    IEnumerator loadIconGenreJson()
    {
        var www = new WWW(urlIconGenre);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
            StartCoroutine(loadIconGenre(www.text));
        else
            Debug.LogWarning("Could not load the genre icon list: " + www.error);

    }


    /// <summary>
    /// Parses the genre icon JSON and downloads the icons one at a time, appending each success to
    /// IconsForGenre, where WaitGenreIcon picks it up. A failed image is only logged, so panels
    /// waiting on that genre keep their current sprite.
    /// </summary>
    IEnumerator loadIconGenre(string json)
    {


        ListContainer container = JsonUtility.FromJson<ListContainer>(json);

       foreach (UrlIconSation urlIconSation in container.RadioList)
        {
            var www = new WWW(urlIconSation.UrlIcon);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
               
                    IconSation iconSation = new IconSation();
                
                    iconSation.NameStation = urlIconSation.NameStation;
                
                    Texture2D texture = www.texture;
                    iconSation.Icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    IconsForGenre.Add(iconSation);
            

            }
            else
            {
                Debug.LogWarning("Could not load image: " + www.error);
            }
            www.Dispose();
        }
    }

    /// <summary>
    /// Panels built before this finishes keep the entry found in the earlier list. A failed
    /// request or a reply without RadioList keeps the earlier list.
    /// </summary>
    IEnumerator loadIconStationJson()
    {
        var www = new WWW(urlIconStation);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Could not load the station icon list: " + www.error);
            yield break;
        }
        ListContainer container = JsonUtility.FromJson<ListContainer>(www.text);
        if (container.RadioList != null)
            list = container.RadioList;

    }
}
/// <summary>
/// Shape JsonUtility maps to and from the icon JSON: an object whose RadioList array holds
/// NameStation and UrlIcon pairs.
/// </summary>
public struct ListContainer
{
    public List<UrlIconSation> RadioList;
    public ListContainer(List<UrlIconSation> _dataList)
    {
        RadioList = _dataList;
    }
}
/// <summary>
/// A downloaded sprite keyed by a station name or, in IconsForGenre, by a genre name.
/// </summary>
[Serializable]
public class IconSation
{
    public string NameStation;
    public Sprite Icon;
}
/// <summary>
/// The field names must match the JSON keys for JsonUtility to fill them.
/// </summary>
[Serializable]
public class UrlIconSation
{
    public string NameStation;
    public string UrlIcon;
}
