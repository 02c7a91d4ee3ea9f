// Stand-in for the Unity engine: WWW and WWWForm over HttpClient (requests run in the background).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static int running;
        internal static int inFlight { get { return Volatile.Read(ref running); } }
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;

        public string url { get; }
        public bool isDone { get { return done; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        /// <summary>
        /// The body is always decoded as UTF-8, whereas Unity uses the charset named in the
        /// response headers.
        /// </summary>
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref running);
            Task.Run(() => Send(postData, headers ?? new Dictionary<string, string>()));
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type",
                        headers.TryGetValue("Content-Type", out var type) ? type : "application/x-www-form-urlencoded");
                }
                foreach (var h in headers.Where(h => h.Key != "Content-Type")) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await http.SendAsync(request))
                {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
            finally { done = true; Interlocked.Decrement(ref running); }
        }

        // Nothing native is held here: Send disposes the response it reads.
        public void Dispose() { }

        // Blocks (up to the timeout) until some request in flight ends.
        internal static void WaitAny(int milliseconds)
        {
            int start = inFlight;
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (inFlight >= start && start > 0 && DateTime.UtcNow < until) Thread.Sleep(1);
        }

    }
}

namespace UnityEngine.Networking
{
    // The game imports this namespace (for nothing it calls); it needs a type to exist.
    internal static class NetworkingNamespace { }
}
