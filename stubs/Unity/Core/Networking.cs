// Stand-in for Unity's UnityWebRequest: real HTTP and file:// reads; the setting STANDIN_HOSTS
// (league.example=http://127.0.0.1:PORT,...) sends a named host to a local stand-in instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get; internal set; }
        public void Dispose() { }

        /// <summary>Turns the received bytes into the handler's content; false when they cannot be.</summary>
        internal virtual bool Process() { return true; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Decodes the received file as audio of the given type.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type;
        AudioClip clip;

        public DownloadHandlerAudioClip(string uri, AudioType audioType) { type = audioType; }

        internal override bool Process()
        {
            clip = AudioClip.Read(bytes, type);
            return clip is not null;
        }

        public static AudioClip GetContent(UnityWebRequest www) { return ((DownloadHandlerAudioClip)www.downloadHandler).clip; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        private volatile bool done;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get { return done; } }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() }; }

        /// <summary>The URL with a host named in STANDIN_HOSTS replaced by its local address.</summary>
        internal static string Mapped(string url)
        {
            string map = Environment.GetEnvironmentVariable("STANDIN_HOSTS");
            if (string.IsNullOrEmpty(map) || !Uri.TryCreate(url, UriKind.Absolute, out Uri u)) return url;
            foreach (string pair in map.Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq).Trim().Equals(u.Host, StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(eq + 1).Trim().TrimEnd('/') + u.PathAndQuery;
            }
            return url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                await Perform();
                if (result == Result.Success && downloadHandler != null && !downloadHandler.Process())
                    Fail(Result.DataProcessingError, "Unable to decode the downloaded data");
                if (downloadHandler != null) downloadHandler.isDone = true;
                done = true;
                op.isDone = true;
            });
            return op;
        }

        private async Task Perform()
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = new Uri(url).LocalPath;
                    if (!File.Exists(path)) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
                    Store(File.ReadAllBytes(path));
                    result = Result.Success;
                    return;
                }
                var msg = new HttpRequestMessage(new HttpMethod(method), Mapped(url));
                using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using HttpResponseMessage resp = await client.SendAsync(msg, cts.Token);
                Store(await resp.Content.ReadAsByteArrayAsync(cts.Token));
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else Fail(Result.ProtocolError, "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase);
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, "Request timeout");
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is InvalidOperationException)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
        }

        private void Store(byte[] data) { if (downloadHandler != null) downloadHandler.bytes = data; }
        private void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }

        /// <summary>
        /// Does nothing here: a request in flight keeps running and its download handler is left as
        /// it is. Unity's Dispose aborts an unfinished request and by default disposes the handler
        /// too.
        /// </summary>
        public void Dispose() { }
    }
}
