// The start: does the host's part. It builds the scene as the Inspector would wire it, starts it,
// runs frames about 60 times a second and reads typed commands (see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Crosstales.Radio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Program
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock time in seconds at the end of the previous frame. Each frame's deltaTime is the
    /// clock's advance since then, so a frame slowed by a long command gets a larger step rather
    /// than losing the time.
    /// </summary>
    static float lastFrame;

    public static void Main()
    {
        // Build must come first, because StartScene wakes only the objects that already exist and
        // are active.
        Build();
        Engine.StartScene();
        var input = new BlockingCollection<string>();
        // Console.ReadLine blocks, so a background thread feeds typed lines into the queue while
        // the main loop keeps running frames. IsBackground lets the process exit while this thread
        // still waits for input.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            // End of input (ReadLine gives null) marks the queue complete. The main loop stops
            // once every queued line has run.
            input.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!Engine.QuitRequested)
        {
            Frame();
            // TryTake does not wait, so frames keep coming while nothing is typed, and at most one
            // command runs per frame.
            if (input.TryTake(out var command))
            {
                // A failing command prints its message instead of ending the program. Examples are
                // a label that Find does not match, whose null then throws, or a number that
                // cannot be parsed.
                try { Console.Write(Run(command)); }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
            else if (input.IsCompleted) break;
        }
    }

    /// <summary>About 60 frames a second; game time follows the clock.</summary>
    static void Frame()
    {
        Thread.Sleep(16);
        float now = (float)clock.Elapsed.TotalSeconds;
        // Engine.Frame gets the measured gap rather than a fixed step. For example, a sleep that
        // overran by a millisecond gives about 0.017 s, so Time.time tracks the wall clock.
        Engine.Frame(now - lastFrame);
        lastFrame = now;
    }

    /// <summary>One typed command; show returns the listing.</summary>
    public static string Run(string command)
    {
        // Splits into at most two parts, the command word and everything after it with spaces
        // kept. For example, "type SearchField jazz radio" gives "type" and "SearchField jazz
        // radio".
        string[] words = command.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "show":
                return Show();
            case "click":
                // The null-conditional means a click on an unmatched label only prints Find's
                // message.
                Find<Button>(rest)?.onClick.Invoke();
                break;
            case "type":
                // The first word names the field, and the text is everything after the first
                // space, so "SearchField jazz radio" sets "jazz radio". With no space, IndexOf
                // gives -1 and the whole of rest, name included, becomes the text.
                var field = Find<InputField>(rest.Split(' ')[0]);
                field.text = rest.Substring(rest.IndexOf(' ') + 1);
                // onEndEdit is invoked by hand with the new text, as when a user finishes editing.
                field.onEndEdit.Invoke(field.text);
                break;
            case "slide":
                // The value is parsed with the invariant culture, so "0.5" reads the same on every
                // locale. A missing value throws IndexOutOfRangeException, which Main prints.
                Find<Slider>(rest.Split(' ')[0]).value = float.Parse(rest.Split(' ')[1], CultureInfo.InvariantCulture);
                break;
            case "toggle":
                var toggle = Find<Toggle>(rest);
                // Flips the current state; the command takes no value.
                toggle.isOn = !toggle.isOn;
                break;
            case "key":
                // Any argument is ignored, and Escape is always pressed. It counts as pressed
                // during the next frame only, because Frame clears the keys at its end.
                Engine.PressKey(KeyCode.Escape);
                break;
            case "wait":
                // Runs frames until game time has advanced by the given seconds; for example,
                // "wait 2" at Time.time 10 runs frames until 12. It stops early if a quit is
                // requested, and no typed command is taken meanwhile.
                for (float end = Time.time + float.Parse(rest, CultureInfo.InvariantCulture); Time.time < end && !Engine.QuitRequested;) Frame();
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                // An unknown or empty command word returns the usage line.
                return "commands: show, click LABEL, type NAME TEXT, slide NAME VALUE, toggle NAME, key escape, wait SECONDS, quit\n";
        }
        return "";
    }

    /// <summary>An active component by its object's name, else by the text it shows.</summary>
    static T Find<T>(string label) where T : Component
    {
        // Takes the component of type T on every active object, parents before children, in
        // ActiveObjects order.
        var all = Engine.ActiveObjects.Select(g => g.GetComponent<T>()).Where(c => c != null).ToList();
        // A match by object name wins over a match by shown text, which is the first Text on the
        // object or its active children. So "click Start" finds the StartPanel button named Start,
        // not the sleep-timer button whose label also reads Start.
        var found = all.FirstOrDefault(c => c.name == label) ?? all.FirstOrDefault(c => c.GetComponentInChildren<Text>()?.text == label);
        // Prints and returns null. Every command except click then uses the null, and Main prints
        // the resulting error.
        if (found == null) Console.WriteLine("Nothing to " + typeof(T).Name + ": " + label);
        return found;
    }

    public static string Show()
    {
        var listing = new StringBuilder();
        foreach (var g in Engine.ActiveObjects)
        {
            // Indents two spaces per ancestor. The Text under StartPanel's Start button has three
            // ancestors (Start, StartPanel, Canvas) and so gets six spaces.
            for (var t = g.transform.parent; t != null; t = t.parent) listing.Append("  ");
            listing.Append(g.name);
            // The cast holds because every GameObject here is given a RectTransform.
            var size = ((RectTransform)g.transform).sizeDelta;
            // Only a size other than zero is listed.
            if (size != default) listing.Append(" " + size.x + "x" + size.y);
            var text = g.GetComponent<Text>();
            // Line breaks are escaped so that each object stays on one listing line.
            if (text != null) listing.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
            var image = g.GetComponent<Image>();
            // A sprite is listed by its name, or by its texture's width and height when the name
            // is null. Every sprite made in Build is named by Blank.
            if (image != null && image.sprite != null) listing.Append(" [" + (image.sprite.name ?? image.sprite.texture.width + "x" + image.sprite.texture.height) + "]");
            var button = g.GetComponent<Button>();
            // The mark appears only when the normal color is exactly blue.
            if (button != null && button.colors.normalColor == Color.blue) listing.Append(" (blue)");
            var toggle = g.GetComponent<Toggle>();
            if (toggle != null) listing.Append(toggle.isOn ? " [x]" : " [ ]");
            var slider = g.GetComponent<Slider>();
            // Uses invariant formatting, so 0.5 prints as 0.5 on any locale.
            if (slider != null) listing.Append(" = " + slider.value.ToString(CultureInfo.InvariantCulture));
            var field = g.GetComponent<InputField>();
            if (field != null) listing.Append(" <" + field.text + ">");
            listing.Append('\n');
        }
        return listing.ToString();
    }

    /// <summary>
    /// The parent is set before SetActive. During Build the scene is not started, so neither call
    /// runs Awake, OnEnable or OnDisable.
    /// </summary>
    static GameObject Object(string name, GameObject parent, bool active = true)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform);
        g.SetActive(active);
        return g;
    }

    static Text Label(string name, GameObject parent, string text)
    {
        var label = Object(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Image Picture(string name, GameObject parent, Sprite sprite)
    {
        var image = Object(name, parent).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    static Button ButtonObject(string name, GameObject parent, string text, UnityAction onClick = null, Sprite sprite = null)
    {
        // The button's object also carries an Image, whose sprite is null unless one is given.
        // When text is given, it gets a child Text named "Text", which is what Find's text match
        // and Show read.
        var button = Picture(name, parent, sprite).gameObject.AddComponent<Button>();
        if (text != null) Label("Text", button.gameObject, text);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static Sprite Blank(string name)
    {
        // Each sprite is a blank 1x1 texture; Show tells the sprites apart by the name set here.
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>The scene, every field set as in the Inspector; nothing runs until Engine.StartScene.</summary>
    public static void Build()
    {
        // Show prints these sprites as [default], [play] and [stop].
        Sprite defaultSprite = Blank("default"), playSprite = Blank("play"), stopSprite = Blank("stop");
        const string server = "https://radioapp.example/test/test/Radio/";

        // The non-UI scripts all sit on this one object, so the references wired below point to
        // components of Managers.
        var managers = Object("Managers", null);
        var manager = managers.AddComponent<BaseManager>();
        var radioManager = managers.AddComponent<RadioManager>();
        radioManager.StationsUrl = server + "stations.json";
        var radioPlayer = managers.AddComponent<RadioPlayer>();
        var simplePlayer = managers.AddComponent<SimplePlayer>();
        simplePlayer.Player = radioPlayer;
        var ads = managers.AddComponent<GoogleADs>();
        ads._GoogleAdsPlayer = managers.AddComponent<GoogleAdsBanner>();
        var radioList = managers.AddComponent<RadioList>();
        managers.AddComponent<FilterRadio>().Manager = manager;
        managers.AddComponent<StartAppBackPlugin>();
        var uniRate = managers.AddComponent<UniRate>();
        // From the third logged event on, LogEvent with canPrompt set raises OnPromptedForRating.
        uniRate.eventsUntilPrompt = 3;
        uniRate.ratePageUrl = "market://details?id=example.radio";
        manager._RadioManager = radioManager;
        manager._RadioPlayer = radioPlayer;
        manager._simplePlayer = simplePlayer;
        manager._GoogleADs = ads;
        manager._DownloadConfig = managers.AddComponent<DownloadConfig>();

        // Prefabs is inactive, so its children are neither woken by StartScene nor listed by Show.
        // GenrePanel and RadioPanel under it are handed to RadioList below.
        var prefabs = Object("Prefabs", null, false);
        var genrePanel = Object("GenrePanel", prefabs);
        genrePanel.AddComponent<Image>();
        genrePanel.AddComponent<Button>();
        Picture("Icon", genrePanel, defaultSprite);
        Label("Name", genrePanel, "");
        var radioPanel = Object("RadioPanel", prefabs);
        radioPanel.AddComponent<Image>();
        radioPanel.AddComponent<Button>();
        // The RadioStatic fields point at the row's own child objects.
        var row = radioPanel.AddComponent<RadioStatic>();
        row.Icon = Picture("Icon", radioPanel, defaultSprite);
        row.Name = Label("Name", radioPanel, "");
        row.Genre = Label("Genre", radioPanel, "");
        row.Description = Label("Description", radioPanel, "");

        var canvasObject = Object("Canvas", null);
        var canvas = canvasObject.AddComponent<Canvas>();
        var startObject = Object("StartPanel", canvasObject);
        var startPanel = startObject.AddComponent<StartPanel>();
        manager._StartPanel = startPanel;
        startPanel.startPanel = startObject;
        startPanel.StartRadioList = ButtonObject("Start", startObject, "Start");
        startPanel.Rate = ButtonObject("Rate", startObject, "Rate");
        startPanel.MoreApps = ButtonObject("More apps", startObject, "More apps");
        // MoreApp and RateApp get the same Button objects as StartPanel's MoreApps and Rate
        // fields, so each of those buttons is referenced by two scripts.
        var moreApp = startObject.AddComponent<MoreApp>();
        moreApp.ButtonOpenMoreApp = startPanel.MoreApps;
        moreApp.url = "https://radioapp.example/more-apps.html";
        var rateApp = startObject.AddComponent<RateApp>();
        rateApp.ButtonRateApp = startPanel.Rate;

        // StationPanel, PlayerPanel and SearchBox start inactive, so Show and Find skip them until
        // something activates them.
        var stationPanel = Object("StationPanel", canvasObject, false);
        startPanel.StationPanel = stationPanel;
        var playerPanel = Object("PlayerPanel", canvasObject, false);
        var content = Object("Content", stationPanel);
        var searchBox = Object("SearchBox", stationPanel, false);
        var searchField = Object("SearchField", searchBox).AddComponent<InputField>();
        // The listeners call RadioList and StartPanel methods straight from onClick. They are
        // added during Build, before any Awake runs.
        ButtonObject("Search", stationPanel, "Search", radioList.OpenSearchByName);
        ButtonObject("Genres", stationPanel, "Genres", radioList.GetGenre);
        ButtonObject("Favorites", stationPanel, "Favorites", radioList.Favorite);
        ButtonObject("Home", stationPanel, "Home", startPanel.OpenStartPanel);
        ButtonObject("Write genre icon JSON", stationPanel, "Write genre icon JSON", radioList.WriteJsonToFile);
        radioList.CountClickForInterstetial = 3;
        radioList.Manager = manager;
        radioList.Content = content.transform;
        radioList.RadioPanel = radioPanel;
        radioList.GenrePanel = genrePanel;
        radioList.radioPlayer = radioPlayer;
        radioList.urlIconStation = server + "icons-stations.json";
        radioList.urlIconGenre = server + "icons-genres.json";
        radioList.EditorNameFilter = searchField;
        radioList.DefaultSationSprite = defaultSprite;

        var bar = Object("CurrentStation", stationPanel);
        var current = bar.AddComponent<CurrentRadioInList>();
        manager._currentRadioInList = current;
        current.Icon = Picture("Icon", bar, defaultSprite);
        current.Name = Label("Name", bar, "");
        current.Description = Label("Description", bar, "");
        // Like and PlayStop have no Text, so click must use their object names.
        current.LikeButton = ButtonObject("Like", bar, null);
        current.StartStop = ButtonObject("PlayStop", bar, null, null, playSprite);
        current.PanelPlayerB = ButtonObject("Open player", bar, "Open player");
        current.PanelPlayer = playerPanel;
        current._RadioPlayer = radioPlayer;
        current.Manager = manager;
        current.PlaySprite = playSprite;
        current.StopSprite = stopSprite;

        var player = playerPanel.AddComponent<Player>();
        manager._Player = player;
        player.Icon = Picture("Icon", playerPanel, defaultSprite);
        player.Name = Label("Name", playerPanel, "");
        player.Description = Label("Description", playerPanel, "");
        // These names differ from the station bar's (Like, PlayStop), so click can tell the two
        // sets apart by name.
        player.LikeButton = ButtonObject("Player like", playerPanel, null);
        player.StartStop = ButtonObject("Player play stop", playerPanel, null, null, playSprite);
        player.Silence = Object("Mute", playerPanel).AddComponent<Toggle>();
        player.Volume = Object("Volume", playerPanel).AddComponent<Slider>();
        player.Volume.value = 1;
        player._RadioPlayer = radioPlayer;
        player.Manager = manager;
        player.PlaySprite = playSprite;
        player.StopSprite = stopSprite;
        // This close action hides PlayerPanel directly from the listener, with no script in
        // between.
        ButtonObject("Close player", playerPanel, "Close player", () => playerPanel.SetActive(false));

        var timerObject = Object("SleepTimer", canvasObject);
        var timer = timerObject.AddComponent<SleepTimer>();
        timer.StartTimerB = ButtonObject("Sleep timer", timerObject, "Start");
        timer.TimeSlider = Object("Minutes", timerObject).AddComponent<Slider>();
        // The sleep-timer slider runs from 1 to 60 in whole numbers and starts at 15, matching the
        // label text set below.
        timer.TimeSlider.minValue = 1;
        timer.TimeSlider.maxValue = 60;
        timer.TimeSlider.wholeNumbers = true;
        timer.TimeSlider.value = 15;
        timer.TextTime = Label("TimerText", timerObject, "15 minutes");

        // The popup starts inactive; RateApp gets both the popup and its button.
        var popup = Object("RatePopup", canvasObject, false);
        rateApp.PopUp = popup;
        rateApp.PopUpRateButton = ButtonObject("Rate now", popup, "Rate now");

        // SplashAd is active from the start and is the Canvas's last child, so Show lists it after
        // the other panels.
        var splash = Object("SplashAd", canvasObject);
        var splashAds = splash.AddComponent<TestSplashAds>();
        // The same object's Image and RectTransform, plus the Canvas, are handed to TestSplashAds.
        splashAds.ADSimitator = splash.AddComponent<Image>();
        splashAds.myRectT = (RectTransform)splash.transform;
        splashAds.canvas = canvas;
    }
}
