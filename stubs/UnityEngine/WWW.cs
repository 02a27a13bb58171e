// Stand-in for Unity's WWW, plain: a real HTTP request through HttpClient, done at once in the constructor.
// Only 127.0.0.1/localhost and the hosts in hostMap are reached; any other host fails as it would offline.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>Host name -> "127.0.0.1:port" of the stand-in server that answers for it.</summary>
        public static Dictionary<string, string> hostMap = new Dictionary<string, string>();

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };

        readonly string err;
        readonly byte[] body = new byte[0];
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        bool disposed;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        /// <summary>POST when postData is given, else GET. Errors: "Could not resolve host: h",
        /// "Request timeout" (10 s), or "CODE Reason" for an HTTP error status (the body is kept).</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.Host != "127.0.0.1" && uri.Host != "localhost")
                {
                    string to;
                    if (!hostMap.TryGetValue(uri.Host, out to)) { err = "Could not resolve host: " + uri.Host; return; }
                    uri = new Uri("http://" + to + uri.PathAndQuery);
                }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using (HttpResponseMessage res = client.Send(req))
                {
                    body = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    this.headers["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
                    foreach (var h in res.Headers) this.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in res.Content.Headers) this.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException) { err = "Request timeout"; }
            catch (Exception e) { err = e.InnerException != null ? e.InnerException.Message : e.Message; }
        }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }

        // As in Unity, reading the results of a disposed request throws.
        public string error { get { Check(); return err; } }
        public byte[] bytes { get { Check(); return body; } }
        public string text { get { Check(); return Encoding.UTF8.GetString(body); } }
        /// <summary>Response headers, names upper-cased, plus "STATUS" (the status line), as Unity's.</summary>
        public Dictionary<string, string> responseHeaders { get { Check(); return headers; } }
        /// <summary>A blank texture holding the body (not decoded); null when the body is empty.</summary>
        public Texture2D texture
        {
            get { Check(); if (body.Length == 0) return null; var t = new Texture2D(); t.LoadImage(body); return t; }
        }

        public void Dispose() { disposed = true; }
        void Check() { if (disposed) throw new ObjectDisposedException("WWW"); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }
}
