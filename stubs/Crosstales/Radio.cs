// Stand-in for the Crosstales Radio library, written for this project from the scripts' calls (not
// the library's code): a station list loaded over HTTP, name and genre filters, and a player that
// reads an ICY stream for its buffering and track title. There is no audio device: the volume is logged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Crosstales.Radio.Model;
using UnityEngine;

namespace Crosstales.Radio.Tool { }
namespace Crosstales.Radio.Util { }
namespace Crosstales.Radio.Model.Util { }

namespace Crosstales.Radio.Model
{
    [Serializable]
    public class RadioStation
    {
        public string Name;
        public string Url;
        public string Genres;
        public string Description;
        public Sprite Icon;
    }

    [Serializable]
    public class RadioFilter
    {
        public string Name;
        public string Genres;
    }

    public class RecordInfo
    {
        public string Artist;
        public string Title;
    }
}

namespace Crosstales.Radio
{
    /// <summary>Loads the station list from StationsUrl after the scene's first frame.</summary>
    public class RadioManager : MonoBehaviour
    {
        public string StationsUrl;
        public List<RadioStation> Stations;
        public bool isReady;
        public RadioFilter Filter = new RadioFilter();
        public event Action OnProviderReady;

        class StationList
        {
            public List<RadioStation> Stations;
        }

        void Start()
        {
            StartCoroutine(load());
        }

        IEnumerator load()
        {
            yield return null;
            var www = new WWW(StationsUrl);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("Could not load the stations: " + www.error);
                yield break;
            }
            Stations = JsonUtility.FromJson<StationList>(www.text).Stations;
            isReady = true;
            RadioPlayer.Raise(OnProviderReady);
        }

        /// <summary>The stations whose Genres contain the filter's Genres, ignoring case; a null filter means Filter.</summary>
        public List<RadioStation> StationsByGenres(bool desc, RadioFilter filter) => Select(desc, s => s.Genres, (filter ?? Filter).Genres);

        public List<RadioStation> StationsByName(bool desc, RadioFilter filter) => Select(desc, s => s.Name, (filter ?? Filter).Name);

        List<RadioStation> Select(bool desc, Func<RadioStation, string> field, string value)
        {
            var found = Stations.Where(s => (field(s) ?? "").Contains(value ?? "", StringComparison.OrdinalIgnoreCase));
            return (desc ? found.OrderByDescending(field, StringComparer.OrdinalIgnoreCase) : found.OrderBy(field, StringComparer.OrdinalIgnoreCase)).ToList();
        }
    }

    /// <summary>Plays Station: reads its ICY stream on a worker thread; the events are raised on the main thread.</summary>
    public class RadioPlayer : MonoBehaviour
    {
        public RadioStation Station;
        public bool isAudioPlaying;
        public RecordInfo RecordInfo = new RecordInfo();
        public RecordInfo NextRecordInfo = new RecordInfo();
        public event Action<RadioStation> OnPlaybackStart, OnPlaybackEnd, OnAudioStart;
        public event Action<RadioStation, float> OnBufferingProgressUpdate;
        IEnumerator playback;
        RadioStation playing;
        CancellationTokenSource cancel;

        /// <summary>What the reading thread has seen so far.</summary>
        class Listening
        {
            public volatile float Progress;
            public volatile string Title, Error;
        }

        /// <summary>Each handler runs on its own; an exception in one is logged.</summary>
        internal static void Raise(Delegate handlers, params object[] args)
        {
            foreach (var handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
                Engine.Guard(() => handler.DynamicInvoke(args));
        }

        public void Play()
        {
            if (Station == null)
            {
                Debug.LogWarning("No station to play");
                return;
            }
            Stop();
            playing = Station;
            cancel = new CancellationTokenSource();
            playback = play(Station, cancel.Token);
            StartCoroutine(playback);
        }

        public void Stop()
        {
            if (playback == null) return;
            StopCoroutine(playback);
            End();
        }

        void End()
        {
            playback = null;
            cancel.Cancel();
            isAudioPlaying = false;
            Raise(OnPlaybackEnd, playing);
        }

        public void ChangeVolume(float volume) => Debug.Log("RadioPlayer volume: " + volume);

        public void Silence() => ChangeVolume(0);

        IEnumerator play(RadioStation station, CancellationToken token)
        {
            RecordInfo = NextRecordInfo = new RecordInfo();
            Raise(OnPlaybackStart, station);
            var listening = new Listening { Progress = -1 };
            Task.Run(() => read(station.Url, listening, token));
            float shown = -1;
            // Playback counts as started only once a stream title arrives. A stream that never
            // sends a StreamTitle therefore stays buffering, and OnAudioStart is never raised
            // here. The library's player raises OnAudioStart when its audio begins.
            while (listening.Title == null)
            {
                if (listening.Error != null)
                {
                    Debug.LogWarning("Could not play " + station.Name + ": " + listening.Error);
                    End();
                    yield break;
                }
                if (listening.Progress != shown)
                {
                    shown = listening.Progress;
                    Raise(OnBufferingProgressUpdate, station, shown);
                }
                yield return null;
            }
            int dash = listening.Title.IndexOf(" - ");
            NextRecordInfo = dash < 0
                ? new RecordInfo { Artist = "", Title = listening.Title }
                : new RecordInfo { Artist = listening.Title.Substring(0, dash), Title = listening.Title.Substring(dash + 3) };
            RecordInfo = NextRecordInfo;
            isAudioPlaying = true;
            Raise(OnAudioStart, station);
        }

        /// <summary>Reads the stream until cancelled: icy-metaint bytes of audio, then a metadata block, in turn.</summary>
        static async Task read(string url, Listening listening, CancellationToken token)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, WWW.Route(url));
                request.Headers.Add("Icy-MetaData", "1");
                using var response = await WWW.client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                int metaInt = int.Parse(response.Headers.GetValues("icy-metaint").First());
                using var stream = await response.Content.ReadAsStreamAsync(token);
                var audio = new byte[metaInt];
                var length = new byte[1];
                while (true)
                {
                    for (int read = 0; read < metaInt;)
                    {
                        int n = await stream.ReadAsync(audio, read, metaInt - read, token);
                        if (n == 0) throw new HttpRequestException("The stream ended");
                        read += n;
                        if (listening.Title == null) listening.Progress = (float)read / metaInt;
                    }
                    await stream.ReadExactlyAsync(length, token);
                    var meta = new byte[length[0] * 16];
                    await stream.ReadExactlyAsync(meta, token);
                    var title = Regex.Match(Encoding.UTF8.GetString(meta), "StreamTitle='(.*?)';");
                    if (title.Success && listening.Title == null) listening.Title = title.Groups[1].Value;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                listening.Error = e.Message;
            }
        }
    }

    /// <summary>Drives the RadioPlayer set in the scene.</summary>
    public class SimplePlayer : MonoBehaviour
    {
        public RadioPlayer Player;
        public event Action<RadioStation> OnAudioStart;

        public RadioStation CurrentStation
        {
            get => Player.Station;
            set => Player.Station = value;
        }

        void Awake()
        {
            Player.OnAudioStart += station => RadioPlayer.Raise(OnAudioStart, station);
        }

        public void Play() => Player.Play();

        public void Stop() => Player.Stop();
    }
}
