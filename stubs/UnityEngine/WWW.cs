// Part of the stand-in for the Unity engine: WWW (real HTTP off the main thread, hosts rewritten by Host.HostMap; files read directly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>
        /// Redirects are not followed here, so a 3xx response comes back as it is, with error set,
        /// unlike Unity's WWW, which follows redirects.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(60) };

        volatile bool done;
        byte[] data;
        string err;
        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Start(url, postData, headers);
        }

        public string url { get; }
        public bool isDone => done;
        /// <summary>
        /// Progress jumps from 0 to 1 in this stub, unlike Unity, which reports fractional progress
        /// during the download.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public byte[] bytes => done ? data ?? Array.Empty<byte>() : Array.Empty<byte>();
        public string text => done && data != null ? System.Text.Encoding.UTF8.GetString(data) : "";
        public string error => done ? err : null;
        public Dictionary<string, string> responseHeaders => done ? headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public void Dispose() { }

        void Fail(string message) { err = message; done = true; }

        void Start(string url, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            if (string.IsNullOrEmpty(url)) { Fail("empty URL"); return; }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile)
            {
                string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                Task.Run(() =>
                {
                    try { data = File.ReadAllBytes(path); }
                    catch (Exception e) { err = e.Message; }
                    done = true;
                });
                return;
            }
            if (uri.Scheme != "http" && uri.Scheme != "https") { Fail("unsupported URL scheme: " + uri.Scheme); return; }
            // Only hosts listed in Host.HostMap, which are rewritten to plain http, and loopback
            // addresses are contacted here; Unity would request any host.
            if (Host.HostMap.TryGetValue(uri.Host, out var mapped))
                uri = new Uri("http://" + mapped + uri.PathAndQuery);
            else if (!uri.IsLoopback) { Fail("host not reachable: " + uri.Host); return; }
            Task.Run(async () =>
            {
                try
                {
                    using var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                    if (postData != null) req.Content = new ByteArrayContent(postData);
                    if (requestHeaders != null)
                        foreach (var kv in requestHeaders)
                            if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
                            {
                                req.Content.Headers.Remove(kv.Key);
                                req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                            }
                    using var resp = await client.SendAsync(req).ConfigureAwait(false);
                    data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + (resp.ReasonPhrase ?? resp.StatusCode.ToString());
                }
                catch (Exception e) { err = e.Message; }
                done = true;
            });
        }
    }
}
