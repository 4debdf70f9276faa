// Stand-in for the game engine (UnityEngine): WWW as a real HTTP client (HttpWebRequest on a worker thread) and WWWForm. The engine is a host and is not rebuilt.
// When GAME_SERVER_URL (or WWW.ServerUrl) is set, every request goes to that scheme/host/port, keeping path and query;
// when neither is set, an http(s) request fails at once with an error, so no run reaches the hosts the code names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public static string ServerUrl { get; set; }

        readonly object _lock = new object();
        volatile bool _done;
        readonly ManualResetEvent _finished = new ManualResetEvent(false);
        readonly int _startFrame = Time.frameCount;
        byte[] _bytes = new byte[0];
        string _error;
        Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();
        HttpWebRequest _request;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var target = Rewrite(url);
            if (target == null)
            {
                Finish(null, null, "no server: GAME_SERVER_URL is not set");
                return;
            }
            try
            {
                _request = (HttpWebRequest)WebRequest.Create(target);
            }
            catch (Exception e)
            {
                Finish(null, null, e.Message);
                return;
            }
            var request = _request;
            request.Method = postData != null ? "POST" : "GET";
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            if (postData != null) request.ContentType = "application/x-www-form-urlencoded";
            if (headers != null)
                foreach (var h in headers) SetHeader(request, h.Key, h.Value);
            new Thread(() => Send(request, postData)) { IsBackground = true }.Start();
        }

        static string Rewrite(string url)
        {
            var server = ServerUrl;
            if (string.IsNullOrEmpty(server)) server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            Uri original;
            if (!Uri.TryCreate(url, UriKind.Absolute, out original) || !original.Scheme.StartsWith("http")) return url;
            if (string.IsNullOrEmpty(server)) return null;
            return server.TrimEnd('/') + original.PathAndQuery;
        }

        static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": request.ContentType = value; break;
                case "content-length": break; // taken from the body
                case "user-agent": request.UserAgent = value; break;
                case "accept": request.Accept = value; break;
                case "referer": request.Referer = value; break;
                // Host, Connection and the other restricted headers are the client's own (the request may go to GAME_SERVER_URL).
                default: if (!WebHeaderCollection.IsRestricted(name)) request.Headers[name] = value; break;
            }
        }

        void Send(HttpWebRequest request, byte[] postData)
        {
            try
            {
                if (postData != null)
                {
                    request.ContentLength = postData.Length;
                    using (var s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                    Finish(response, ReadAll(response), null);
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                    using (response)
                        Finish(response, ReadAll(response), (int)response.StatusCode + " " + response.StatusDescription);
                else
                    Finish(null, null, e.Message);
            }
            catch (Exception e)
            {
                Finish(null, null, e.Message);
            }
        }

        static byte[] ReadAll(HttpWebResponse response)
        {
            using (var s = response.GetResponseStream())
            using (var m = new MemoryStream())
            {
                var buffer = new byte[8192];
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0) m.Write(buffer, 0, n);
                return m.ToArray();
            }
        }

        // Header names are given upper-cased, with the status line under STATUS, as the engine does.
        void Finish(HttpWebResponse response, byte[] body, string error)
        {
            var headers = new Dictionary<string, string>();
            if (response != null)
            {
                headers["STATUS"] = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
                foreach (string key in response.Headers.AllKeys) headers[key.ToUpperInvariant()] = response.Headers[key];
            }
            lock (_lock)
            {
                _bytes = body ?? new byte[0];
                _error = error;
                _responseHeaders = headers;
            }
            _done = true;
            _finished.Set();
        }

        // As in the engine, a request is never done in the frame that started it.
        bool Started { get { return Time.frameCount != _startFrame; } }
        public bool isDone { get { return _done && Started; } }

        // Engine frames are not paced by the clock here, so a coroutine waiting on the request gives it up to 0.1 s per later frame.
        public override bool keepWaiting { get { return !Started || (!_done && !_finished.WaitOne(100, false)); } }

        public string error { get { lock (_lock) return _done ? _error : null; } }
        public byte[] bytes { get { lock (_lock) return _done ? _bytes : new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { lock (_lock) return _done ? _responseHeaders : new Dictionary<string, string>(); } }

        public string text
        {
            get
            {
                var b = bytes;
                var skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null) tex.LoadImage(bytes);
        }

        public void Dispose()
        {
            var r = _request;
            if (r != null && !_done) r.Abort();
        }

        // Escapes as for a form value: letters, digits and -_.~ stay, space becomes '+', the rest %XX of UTF-8.
        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                var c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("X2"));
            }
            return sb.ToString();
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        // URL-encoded body: name=value pairs joined by '&'.
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in _fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
