// Stand-in for UnityEngine.WWW (legacy): a real HTTP request that completes in the background; a coroutine
// `yield return www` waits until it is done. GAME_SERVER_URL (or WWW.ServerOverride) rewrites the scheme, host
// and port of every request; the path and query stay as the code wrote them.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        /// <summary>Base address (e.g. http://127.0.0.1:5080) that every request goes to; empty = the URL as is.</summary>
        public static string ServerOverride { get; set; } = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] body = new byte[0];
        Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Rewrite(url));
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers)
                {
                    if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
                    request.Content.Headers.Remove(h.Key);
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            _ = Send(request);
        }

        static string Rewrite(string url)
        {
            if (string.IsNullOrEmpty(ServerOverride)) return url;
            // Unity's WWW sends to the URL as given. Here, when ServerOverride is set it must be
            // an absolute URI, because new Uri throws on a relative one and the exception leaves
            // this constructor.
            var to = new Uri(ServerOverride);
            return new UriBuilder(url) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri.AbsoluteUri;
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (var response = await client.SendAsync(request, cancel.Token))
                {
                    var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in response.Headers) h[p.Key] = string.Join(", ", p.Value);
                    foreach (var p in response.Content.Headers) h[p.Key] = string.Join(", ", p.Value);
                    h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    received = h;
                }
            }
            catch (Exception) { } // a failed request is done with an empty body
            finally
            {
                request.Dispose();
                done = true;
            }
        }

        public bool isDone => done;
        public override bool keepWaiting => !done;
        public string text => Encoding.UTF8.GetString(body);
        public Dictionary<string, string> responseHeaders => received;
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(body);
                return t;
            }
        }

        public void Dispose() => cancel.Cancel();
    }
}
