// Stand-in for Unity's WWW, written for this project (not Unity's code): a real HTTP GET. With the
// WWW_BASE setting (e.g. http://127.0.0.1:8080), http(s)://HOST/PATH goes to WWW_BASE/HOST/PATH.
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        public static string Base = Environment.GetEnvironmentVariable("WWW_BASE");
        internal static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url)
        {
            request = Fetch(url);
        }

        async Task<byte[]> Fetch(string url)
        {
            try
            {
                using var response = await client.GetAsync(Route(url));
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception e)
            {
                failure = e.Message;
                return Array.Empty<byte>();
            }
        }

        internal static string Route(string url)
        {
            var m = Regex.Match(url, "^https?://(.*)$");
            return string.IsNullOrEmpty(Base) || !m.Success ? url : Base.TrimEnd('/') + "/" + m.Groups[1].Value;
        }

        public bool isDone => request.IsCompleted;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone ? request.Result : Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(bytes);

        /// <summary>The response is closed once read, so there is nothing more to free.</summary>
        public void Dispose() { }

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(8, 8);
                texture.LoadImage(bytes);
                return texture;
            }
        }
    }
}
