/*
 * Tests the app's behaviour end to end through Program's text commands and Engine frames, with the
 * web server stub running in-process on a loopback port. xUnit builds a new instance for each
 * test, so each test gets a fresh temporary data folder. The constructor routes WWW requests to
 * the server, points the persistent and asset folders into that temporary folder, and opens the
 * scene. Run follows each command with one frame. Until keeps running frames, with short real
 * sleeps, until a condition holds or 15 seconds pass. Shown flattens the scene listing so tests
 * can assert on substrings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crosstales.Radio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs of shared/DESIGN.md, driven through the example's scene and commands, with the web
/// server stand-in in-process on a free loopback port.
/// </summary>
public class JobTests
{
    /// <summary>
    /// One 60 Hz frame, in game seconds. Run and, by default, Until advance Time by this much per
    /// frame.
    /// </summary>
    const float Step = 1f / 60;
    /// <summary>
    /// Static fields initialise in textual order, so the port is picked before the server starts on
    /// it. Both are set once for the whole class.
    /// </summary>
    static readonly int port = FreePort();
    static readonly HttpListener server = WebServer.Program.Start(port);
    /// <summary>
    /// A separate folder per test instance, so PlayerPrefs and Resources start empty in every test.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory().FullName;

    public JobTests()
    {
        // Reset in every test because FailedConfigLeavesTheAdsWithoutIds points this static at a
        // dead port.
        WWW.Base = "http://127.0.0.1:" + port;
        Application.persistentDataPath = Path.Combine(data, "persistent");
        // Resources.Load and the genre icon JSON writer both resolve to data/Resources, which is
        // created next.
        Application.dataPath = data;
        Directory.CreateDirectory(Path.Combine(data, "Resources"));
        Open();
    }

    /// <summary>
    /// Binds port 0 so the OS picks a port, then releases it. The port is only known to be free at
    /// that moment. FailedConfigLeavesTheAdsWithoutIds relies on nothing listening there
    /// afterwards.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    /// <summary>
    /// Also used to simulate an app restart. The data folder, and so the PlayerPrefs file, stays
    /// the same.
    /// </summary>
    static void Open()
    {
        Engine.Reset();
        Program.Build();
        Engine.StartScene();
        Engine.Frame(Step);
    }

    static void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            Program.Run(command);
            // One frame after each command lets its effects advance before the next command runs.
            Engine.Frame(Step);
        }
    }

    /// <summary>The listing with its indentation taken off.</summary>
    static string Shown() => string.Join("\n", Program.Show().Split('\n').Select(l => l.Trim()));

    static bool Logged(string text)
    {
        lock (Engine.Logs) return Engine.Logs.Any(l => l.Contains(text));
    }

    /// <summary>
    /// Splitting on text gives one more piece than there are non-overlapping occurrences. For
    /// example, "aXbX" split on "X" gives 3 pieces, so the count is 2.
    /// </summary>
    static int Count(string text, string within) => within.Split(text).Length - 1;

    /// <summary>Runs frames, giving the web requests time, until the condition holds.</summary>
    static void Until(Func<bool> condition, float step = Step)
    {
        // Each pass checks the condition, fails the test after 15 real seconds, runs one frame,
        // then sleeps 2 ms. The failure message includes the current listing.
        for (var start = DateTime.Now; !condition(); Thread.Sleep(2))
        {
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(15), "Timed out; the scene shows:\n" + Shown());
            Engine.Frame(step);
        }
    }

    static void UntilShown(string text) => Until(() => Shown().Contains(text));

    /// <summary>Config loaded, Start clicked, genres with their icons listed.</summary>
    static void Ready()
    {
        // Waits for the config log before pressing Start. It then waits for the Jazz genre's 23x23
        // icon, the last genre row checked.
        Until(() => Logged("Found ..."));
        Run("click Start");
        UntilShown("[23x23]\nName \"Jazz\"");
    }

    static void PlayAlpha()
    {
        Ready();
        Run("click Rock");
        UntilShown("[10x10]\nName \"Alpha Rock\"");
        Run("click Alpha Rock");
        // The track title comes from the ICY stream's metadata, so this also waits for playback.
        UntilShown("Description \"The Alphas \\nFirst Light\"");
    }

    /// <summary>
    /// Takes the first active object carrying T; First throws if there is none.
    /// </summary>
    static T Find<T>() => Engine.ActiveObjects.Select(g => g.GetComponent<T>()).First(c => c != null);

    /// <summary>
    /// Finds a station row by its Text and returns the sprite of the Image on the row's first
    /// child.
    /// </summary>
    static Sprite IconOf(string station) =>
        Engine.ActiveObjects.First(g => g.name == "RadioPanel(Clone)" && g.GetComponentInChildren<Text>().text == station)
            .transform.GetChild(0).GetComponent<Image>().sprite;

    [Fact]
    public void StartOpensTheStationsAndRequestsAnInterstitialWithTheConfigId_MoreAppsOpensItsUrl_HomeGoesBack()
    {
        Ready();
        Assert.True(Logged("AdMob interstitial ca-app-pub-0000000000000000/1000000003 requested"));
        Run("click More apps");
        Assert.True(Logged("OpenURL: https://radioapp.example/more-apps.html"));
        // More apps requests a second interstitial, so two are logged in total.
        Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("AdMob interstitial")));
        Run("click Home");
        Assert.DoesNotContain("StationPanel", Shown());
    }

    [Fact]
    public void FailedConfigLeavesTheAdsWithoutIds()
    {
        // Nothing listens on this port, so the config request fails. The interstitial below is
        // then requested with an empty id, hence the two spaces in the log text.
        WWW.Base = "http://127.0.0.1:" + FreePort();
        Open();
        Until(() => Logged("Could not load the config"));
        Run("click Start");
        Assert.True(Logged("AdMob interstitial  requested"));
    }

    [Fact]
    public void GenresAreOnePanelPerWholeGenresStringWithItsIcon()
    {
        Ready();
        string shown = Shown();
        // "Rock, Pop" counts as one genre panel of its own and is not split into Rock and Pop.
        Assert.Equal(4, Count("GenrePanel(Clone)", shown));
        Assert.Contains("[20x20]\nName \"Rock\"", shown);
        Assert.Contains("[21x21]\nName \"Rock, Pop\"", shown);
        Assert.Contains("[22x22]\nName \"Pop\"", shown);
    }

    [Fact]
    public void GenreListsItsStations_GenreAndStationPicksShareOneInterstitialCounter()
    {
        Ready();
        Run("click Rock");
        string shown = Shown();
        Assert.Equal(3, Count("RadioPanel(Clone)", shown));
        // Gamma Mix, whose genre is "Rock, Pop", is listed under Rock too.
        Assert.Contains("Name \"Gamma Mix\"\nGenre \"Rock, Pop\"", shown);
        Run("click Genres", "click Pop", "click Delta Pop");
        // Over the Rock, Pop and Delta Pop picks, only one more interstitial is logged. The Gamma
        // Mix pick adds none.
        Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("AdMob interstitial")));
        Run("click Gamma Mix", "click Genres");
        Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("AdMob interstitial")));
    }

    [Fact]
    public void SearchListsTheStationsWhoseNameMatchesAndHidesTheBox()
    {
        Ready();
        Run("click Search");
        Assert.Contains("SearchField", Shown());
        // Lower-case "jazz" still matches both Jazz stations.
        Run("type SearchField jazz");
        string shown = Shown();
        Assert.Equal(2, Count("RadioPanel(Clone)", shown));
        Assert.Contains("Name \"Epsilon Jazz\"", shown);
        Assert.Contains("Name \"Zeta Jazz Lounge\"", shown);
        Assert.DoesNotContain("SearchField", shown);
    }

    [Fact]
    public void RowIconsComeFromTheCacheFileElseTheSharedListElseADownload()
    {
        Application.persistentDataPath = Path.Combine(data, "Gamma Mix");
        string cache = Path.Combine(Application.persistentDataPath, "IconsStations");
        Directory.CreateDirectory(cache);
        // A 24-byte PNG header. Width is bytes 16 to 19 and height is bytes 20 to 23, so 0,0,0,30
        // in each makes LoadImage report 30x30.
        var header = new byte[24];
        "\x89PNG".Select(c => (byte)c).ToArray().CopyTo(header, 0);
        header[19] = header[23] = 30;
        File.WriteAllBytes(Path.Combine(cache, "Alpha Rock"), header);
        Ready();
        Run("click Rock");
        UntilShown("[11x11]\nName \"Beta Rock FM\"");
        UntilShown("[12x12]\nName \"Gamma Mix\"");
        // The cached file wins for Alpha Rock at 30x30, while the other rows show their downloaded
        // sizes.
        Assert.Contains("[30x30]\nName \"Alpha Rock\"", Shown());
        Sprite downloaded = IconOf("Beta Rock FM");
        Run("click Genres", "click Jazz");
        // The Jazz stations' icons fail to load, so their rows keep the default image.
        Until(() => Logged("Could not load image"));
        Assert.Contains("[default]\nName \"Epsilon Jazz\"", Shown());
        Assert.Contains("[default]\nName \"Zeta Jazz Lounge\"", Shown());
        Run("click Genres", "click Rock");
        // Coming back to Rock reuses the same Sprite object, so the downloaded icon is held rather
        // than fetched again.
        Assert.Same(downloaded, IconOf("Beta Rock FM"));
    }

    [Fact]
    public void RowsAreBuiltWhenTheIconListReplyHasNoList()
    {
        Engine.Reset();
        Program.Build();
        // Set before StartScene so the scene asks for the icon list at a URL whose reply has no
        // list. The rows still appear, with default icons.
        Find<RadioList>().urlIconStation = "https://radioapp.example/test/test/Radio/config.json";
        Engine.StartScene();
        Ready();
        Run("click Rock");
        Assert.Contains("[default]\nName \"Gamma Mix\"", Shown());
    }

    [Fact]
    public void PickedStationPlaysAndTheBarShowsItsIconNameAndTrack()
    {
        PlayAlpha();
        string shown = Shown();
        Assert.Contains("CurrentStation\nIcon [10x10]\nName \"Alpha Rock\"", shown);
        Assert.Contains("PlayStop [stop]", shown);
        Assert.Equal(1, UniRate.Instance.eventCount);
        // Log lines equal to the RadioStation type name are counted per station switch. Switching
        // back to Alpha Rock must log as many as the switch to Beta Rock FM did.
        int AudioStarts() { lock (Engine.Logs) return Engine.Logs.Count(l => l == typeof(Crosstales.Radio.Model.RadioStation).FullName); }
        int before = AudioStarts();
        Run("click Beta Rock FM");
        UntilShown("Description \"Beta Band \\nOld Roads\"");
        int once = AudioStarts() - before;
        Run("click Alpha Rock");
        UntilShown("Description \"The Alphas \\nFirst Light\"");
        Assert.Equal(once, AudioStarts() - before - once);
    }

    [Fact]
    public void BarShowsBufferingThenTheTrack_PlayStopToggles()
    {
        Ready();
        Run("click Rock");
        UntilShown("Name \"Beta Rock FM\"");
        Run("click Beta Rock FM");
        // A buffering message shows before the track title arrives.
        UntilShown("Description \"Buffering: ");
        UntilShown("Description \"Beta Band \\nOld Roads\"");
        Run("click PlayStop");
        Assert.True(Logged("Playback ended"));
        Assert.Contains("PlayStop [play]", Shown());
        Run("click PlayStop");
        UntilShown("Description \"Beta Band \\nOld Roads\"");
        Assert.Contains("PlayStop [stop]", Shown());
    }

    [Fact]
    public void PlayerViewShowsTheBannerAndStation_MuteThenUnmuteRestoresTheSliderVolume()
    {
        PlayAlpha();
        Run("click Open player");
        Assert.True(Logged("AdMob banner ca-app-pub-0000000000000000/1000000002"));
        Assert.Contains("PlayerPanel\nIcon [default]\nName \"Alpha Rock\"\nDescription \"The Alphas \\nFirst Light\"", Shown());
        Run("slide Volume 0.5", "toggle Mute");
        // After a 0.5 volume, muting logs 0 and unmuting restores 0.5, not full volume.
        Assert.Equal("RadioPlayer volume: 0", Engine.Logs.Last(l => l.Contains("volume")));
        Run("toggle Mute");
        Assert.Equal("RadioPlayer volume: 0.5", Engine.Logs.Last(l => l.Contains("volume")));
        Run("click Player play stop");
        Assert.Contains("Player play stop [play]", Shown());
    }

    [Fact]
    public void LikeTogglesAFavourite_FavoritesListsIt_GenresReopensTheLastGenre_ItLastsARestart()
    {
        // Queued without frames, before any genre has loaded. The test then waits for the genre
        // list to appear.
        foreach (var command in new[] { "click Start", "click Favorites", "click Genres" }) Program.Run(command);
        UntilShown("[23x23]\nName \"Jazz\"");
        PlayAlpha();
        Run("click Like");
        Assert.Contains("Like (blue)", Shown());
        Run("click Favorites");
        Assert.Equal(1, Count("RadioPanel(Clone)", Shown()));
        Run("click Genres");
        // Genres reopens the last genre, Rock, with its three stations.
        Assert.Equal(3, Count("RadioPanel(Clone)", Shown()));
        // Restart with the same PlayerPrefs file; the favourite must survive it.
        Open();
        Ready();
        Run("click Favorites");
        Assert.Contains("Name \"Alpha Rock\"", Shown());
        Run("click Alpha Rock");
        Run("click Like", "click Favorites");
        Assert.DoesNotContain("(blue)", Shown());
        Assert.Equal(0, Count("RadioPanel(Clone)", Shown()));
    }

    [Fact]
    public void SleepTimerCountsDownAndQuits()
    {
        Run("slide Minutes 2");
        Assert.Contains("TimerText \"2 minutes\"", Shown());
        Run("click Sleep timer");
        Assert.Contains("Sleep timer\nText \"Stop\"", Shown());
        // 70 game seconds of one-second frames bring a 2-minute timer down to 1 minute.
        for (int second = 0; second < 70; second++) Engine.Frame(1);
        Assert.Contains("Minutes = 1\nTimerText \"1 minutes\"", Shown());
        Assert.False(Engine.QuitRequested);
        Until(() => Engine.QuitRequested, 1);
        // The timer was 120 seconds, and Until steps one game second per frame, so the quit
        // arrives before 125.
        Assert.True(Time.time < 125);
    }

    [Fact]
    public void SleepTimerStopCancelsIt()
    {
        // Start then Stop; 120 game seconds later there is still no quit.
        Run("slide Minutes 1", "click Sleep timer", "click Sleep timer");
        Assert.Contains("Sleep timer\nText \"Start\"", Shown());
        for (int second = 0; second < 120; second++) Engine.Frame(1);
        Assert.False(Engine.QuitRequested);
    }

    [Fact]
    public void RateOpensTheRatePage_ThePopupShowsOnlyAtExactlyEventsUntilPrompt()
    {
        Ready();
        Run("click Rate");
        Assert.True(Logged("OpenURL: market://details?id=example.radio"));
        Run("click Rock", "click Alpha Rock", "click Beta Rock FM");
        Assert.DoesNotContain("RatePopup", Shown());
        // The popup stays hidden after two station picks and appears on the Gamma Mix pick.
        Run("click Gamma Mix");
        Assert.Contains("RatePopup", Shown());
        Run("click Rate now");
        Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("OpenURL: market")));
        // Hidden directly rather than through a command. The next pick must not show it again,
        // since the count no longer matches exactly.
        Engine.ActiveObjects.First(g => g.name == "RatePopup").SetActive(false);
        Run("click Alpha Rock");
        Assert.DoesNotContain("RatePopup", Shown());
    }

    [Fact]
    public void EscapeGoesToStartAppThenQuits()
    {
        Run("key escape");
        Assert.True(Logged("StartApp: ad loaded"));
        Assert.True(Logged("StartApp: back pressed on Managers"));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void FilterRadioSetsTheGenreFilter()
    {
        Engine.Frame(Step);
        Find<FilterRadio>().FilterGenre("Jazz");
        Assert.Equal("Jazz", Find<RadioManager>().Filter.Genres);
    }

    [Fact]
    public void WriteGenreIconJsonWritesTheResourceFile()
    {
        Ready();
        Run("click Write genre icon JSON");
        // Written under data/Resources because dataPath points at the test's data folder.
        string json = File.ReadAllText(Path.Combine(data, "Resources", "RadioIconGenreJson.json"));
        Assert.Contains("\"NameStation\": \"Rock, Pop\"", json);
        Assert.Contains("\"UrlIcon\": \"https://icons.example/test/test/images.jpg\"", json);
    }

    [Fact]
    public void SplashAdIsSizedTo320x250()
    {
        Engine.Frame(Step);
        Assert.Contains("SplashAd 320x250", Shown());
    }

    [Fact]
    public void TimersCallBackAfterTheirTime()
    {
        var host = Find<SleepTimer>();
        int calls = 0;
        // With one-second frames, a 2-second game-time timer has not fired after one frame and has
        // fired after two.
        host.StartCoroutine(Timer.Start(2, () => calls++));
        Engine.Frame(1);
        Assert.Equal(0, calls);
        Engine.Frame(1);
        Assert.Equal(1, calls);
        float start = Time.realtimeSinceStartup;
        // Realtime timers follow the stopwatch, not game time. Until keeps sleeping between frames
        // until both have fired, which must take at least 0.05 real seconds.
        host.StartCoroutine(Timer.StartRealtime(0.05f, () => calls++));
        host.StartCoroutine(host.StartRealtime(0.05f, () => calls++));
        Until(() => calls == 3);
        Assert.True(Time.realtimeSinceStartup - start >= 0.05f);
    }
}
