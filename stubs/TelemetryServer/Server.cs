// Stand-in for the telemetry server that the scripts log in to and read time series from. It binds
// 127.0.0.1, checks the users and tokens of its settings (settings.json beside it) and answers from
// a CSV data file (entity view id, key, ts in ms, value).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace TelemetryServer
{
    public class Settings
    {
        public int Port { get; set; }
        public string DataFile { get; set; }
        public double TokenLifetimeSeconds { get; set; }
        public Dictionary<string, string> Users { get; set; }

        /// <summary>
        /// The settings beside the program; a relative data file lies beside it too.
        /// </summary>
        public static Settings Load()
        {
            Settings settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            settings.DataFile = Path.Combine(AppContext.BaseDirectory, settings.DataFile);
            return settings;
        }
    }

    public class Server : IDisposable
    {
        private static readonly Regex timeSeries = new Regex("^/api/plugins/telemetry/ENTITY_VIEW/([^/]+)/values/timeseries$");

        private readonly Settings settings;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, DateTime> issued = new ConcurrentDictionary<string, DateTime>();

        public Server(Settings settings)
        {
            this.settings = settings;
            listener.Prefixes.Add("http://127.0.0.1:" + settings.Port + "/");
        }

        public static void Main()
        {
            Settings settings = Settings.Load();
            new Server(settings).Start();
            Console.WriteLine("Telemetry server stand-in on http://127.0.0.1:" + settings.Port + ", data file " + settings.DataFile + ", tokens valid " + settings.TokenLifetimeSeconds + " s");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            (int status, object body) = Route(request);
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " " + status);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            if (body != null)
            {
                context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(body));
            }
            context.Response.Close();
        }

        private (int, object) Route(HttpListenerRequest request)
        {
            Match series = timeSeries.Match(request.Url.AbsolutePath);
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/auth/login")
            {
                return Login(request);
            }
            if (request.HttpMethod == "GET" && series.Success)
            {
                return Authorized(request) ? TimeSeries(series.Groups[1].Value, request) : (401, null);
            }
            return (404, null);
        }

        private (int, object) Login(HttpListenerRequest request)
        {
            Dictionary<string, string> credentials;
            try
            {
                credentials = JsonSerializer.Deserialize<Dictionary<string, string>>(request.InputStream);
            }
            catch (JsonException)
            {
                return (400, null);
            }
            if (!credentials.TryGetValue("username", out string username) || !credentials.TryGetValue("password", out string password)
                || !settings.Users.TryGetValue(username, out string expected) || password != expected)
            {
                return (401, null);
            }
            string token = NewToken();
            issued[token] = DateTime.UtcNow;
            return (200, new { token, refreshToken = NewToken() });
        }

        private static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        }

        /// <summary>
        /// X-Authorization must hold "Bearer " and an access token issued here within the token
        /// lifetime; a refresh token is no bearer.
        /// </summary>
        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["X-Authorization"] ?? "";
            return header.StartsWith("Bearer ") && issued.TryGetValue(header.Substring(7), out DateTime at)
                && (DateTime.UtcNow - at).TotalSeconds <= settings.TokenLifetimeSeconds;
        }

        /// <summary>
        /// Without startTs: the latest sample of each key. With startTs and endTs: the samples in
        /// that window, ordered by orderBy (DESC unless ASC).
        /// </summary>
        private (int, object) TimeSeries(string view, HttpListenerRequest request)
        {
            string startText = request.QueryString["startTs"];
            long startTs = 0;
            long endTs = 0;
            bool window = startText != null;
            if (window && !(long.TryParse(startText, out startTs) && long.TryParse(request.QueryString["endTs"], out endTs)))
            {
                return (400, null);
            }
            List<string[]> rows;
            try
            {
                rows = File.ReadLines(settings.DataFile).Skip(1).Select(line => line.Split(',')).Where(row => row[0] == view).ToList();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return (500, null);
            }
            string[] keys = request.QueryString["keys"]?.Split(',') ?? rows.Select(row => row[1]).Distinct().ToArray();
            Dictionary<string, object> answer = new Dictionary<string, object>();
            foreach (string key in keys)
            {
                var samples = rows.Where(row => row[1] == key).Select(row => new { ts = long.Parse(row[2]), value = row[3] });
                if (!window)
                {
                    samples = samples.OrderByDescending(sample => sample.ts).Take(1);
                }
                else
                {
                    samples = samples.Where(sample => sample.ts >= startTs && sample.ts <= endTs);
                    samples = request.QueryString["orderBy"] == "ASC" ? samples.OrderBy(sample => sample.ts) : samples.OrderByDescending(sample => sample.ts);
                }
                answer[key] = samples.ToList();
            }
            return (200, answer);
        }
    }
}
