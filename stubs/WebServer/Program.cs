// Stand-in for the servers the app reaches (config, icon lists, icons, station list, radio streams),
// written for this project: on 127.0.0.1 only, GET /HOST/PATH returns stubs/www/HOST/PATH. A request
// with Icy-MetaData: 1 gets an endless ICY stream of silence whose titles are the file's lines.
// Run: dotnet run --project stubs/WebServer -- PORT
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServer
{
    public static class Program
    {
        const int MetaInt = 8192;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Serving " + Root + " on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>The checkout's stubs/www, found above this program's folder.</summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "www"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs", "www");
            }
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string root = Root;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    new Thread(() => Serve(context, root)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListenerContext context, string root)
        {
            using var response = context.Response;
            string path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            try
            {
                if (!File.Exists(path)) response.StatusCode = 404;
                else if (context.Request.Headers["Icy-MetaData"] == "1") Stream(response, File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray());
                else response.OutputStream.Write(File.ReadAllBytes(path));
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException)
            {
                // the client went away
            }
        }

        /// <summary>About 16 KB of silence a second; after every MetaInt bytes the title of the moment, each line for 5 seconds.</summary>
        static void Stream(HttpListenerResponse response, string[] titles)
        {
            response.AddHeader("icy-metaint", MetaInt.ToString());
            response.ContentType = "audio/mpeg";
            response.SendChunked = true;
            var silence = new byte[1024];
            var clock = Stopwatch.StartNew();
            while (true)
            {
                for (int sent = 0; sent < MetaInt; sent += silence.Length)
                {
                    response.OutputStream.Write(silence);
                    Thread.Sleep(62);
                }
                string title = titles[(int)(clock.Elapsed.TotalSeconds / 5) % titles.Length];
                byte[] text = Encoding.UTF8.GetBytes("StreamTitle='" + title + "';");
                var meta = new byte[1 + (text.Length + 15) / 16 * 16];
                meta[0] = (byte)((meta.Length - 1) / 16);
                text.CopyTo(meta, 1);
                response.OutputStream.Write(meta);
            }
        }
    }
}
