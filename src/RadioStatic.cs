/*
 * Shows one station in a list row and picks its icon in a fixed order. It first uses a file cached
 * under persistentDataPath/IconsStations and named after the station. If there is none, it uses a
 * sprite already in the list's shared IconsForStations, and failing that it downloads from the
 * given URL entry. Downloaded sprites are appended to that shared list, so later rows for the same
 * station reuse them. GetStation hands the station back when the row is clicked.
 */
using Crosstales.Radio;
using Crosstales.Radio.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

using System.IO;
using Crosstales.Radio.Tool;
using Crosstales.Radio.Model.Util;
using Crosstales.Radio.Util;

public class RadioStatic : MonoBehaviour {
    RadioPlayer Player;
    public Image Icon;
    public Text Name;
    public Text Genre;
    public Text Description;
    private RadioStation _RadioStation;
    private LoadIconForStation _LoadIconForStation;
    private RadioList _RadioList;
    /// <summary>
    /// Stays true once a cached file has been found, so a later SetData call on this row skips the
    /// scan and takes the shared icon.
    /// </summary>
    private bool isLocalIcon;

    private string filePath_android;
    private string filePath_Windows;
    string[] iconFiles;
    void Start () {

      
    }

    void Update () {
		
	}

    /// <summary>
    /// On first use the cache directory persistentDataPath/IconsStations is created, so GetFiles
    /// returns nothing then. A cached file counts when its name is the station name, with no
    /// extension, and that file IconsStations/&lt;station name&gt; is read.
    /// </summary>
    public void SetData(RadioStation radioStation, RadioPlayer player, Sprite sprite, RadioList radioList, UrlIconSation urlIconSation)
    {
        filePath_android = Application.persistentDataPath;
        filePath_Windows = Application.dataPath;
        _RadioStation = radioStation;
        _RadioList = radioList;
        // The default sprite goes in first, so the row shows something while an icon is read or
        // downloaded.
        Icon.sprite = sprite;
        Name.text = _RadioStation.Name;
        Genre.text = _RadioStation.Genres;
        Description.text = _RadioStation.Description;
        Player = player;
        // Looked up before the cache check. It is used when no cached file is found, or when an
        // earlier call on this row already found one.
        IconSation sharedIcon = _RadioList.IconsForStations.Find(x => x.NameStation == _RadioStation.Name);
        if (!isLocalIcon)
        {
            if (System.IO.Directory.Exists(filePath_android + "/IconsStations"))
            {
                iconFiles = System.IO.Directory.GetFiles(filePath_android + "/IconsStations");

            }
            else
            {
                System.IO.Directory.CreateDirectory(filePath_android + "/IconsStations");
                iconFiles = System.IO.Directory.GetFiles(filePath_android + "/IconsStations");
            }

            foreach (string item in iconFiles)
            {

                if (Path.GetFileName(item) == _RadioStation.Name)
                {
                    isLocalIcon = true;
                }
            }
            Debug.Log("isLocalIcon " + isLocalIcon);

            if (!isLocalIcon)
            {
                if (sharedIcon == null)
                {
                    StartCoroutine(LoadIcon(urlIconSation));
                }
                else
                {
                    Icon.sprite = sharedIcon.Icon;
                }
            }
            else
            {
                byte[] bytes = File.ReadAllBytes(filePath_android + "/IconsStations/" + _RadioStation.Name);
               
                // LoadImage resizes the 1x1 texture to the decoded image. This sprite is centred,
                // while downloaded sprites pivot at the bottom-left.
                Texture2D texture = new Texture2D(1, 1);
                texture.LoadImage(bytes);

                Icon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f,0.5f));
            }
        }
        else
        {
            Icon.sprite = sharedIcon.Icon;
        }



    }
    public void UpdateIcon(Sprite sprite)
    {
        Icon.sprite = sprite;
    }
    public RadioStation GetStation()
    {
        return _RadioStation;
    }

    /// <summary>
    /// Downloads the icon, shows it and adds it to the shared list. A null entry leaves the default
    /// sprite in place, and a failed request is only logged.
    /// </summary>
    IEnumerator LoadIcon(UrlIconSation urlIconSation)
    {
        if (urlIconSation==null)
        {
            yield break;
        }
        var www = new WWW(urlIconSation.UrlIcon);
        yield return www;


        if (string.IsNullOrEmpty(www.error))
        {



            IconSation iconSation = new IconSation();

            iconSation.NameStation = urlIconSation.NameStation;

            Texture2D texture = www.texture;
            iconSation.Icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            _RadioList.IconsForStations.Add(iconSation);
            Icon.sprite =iconSation.Icon;

          
        }
        else
        {
            Debug.LogWarning("Could not load image: " + www.error);
        }
        www.Dispose();

    }

}
