// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, real HTTP and file:// reads on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        class Field { public string Name, Text; public byte[] Data; }

        readonly List<Field> _fields = new List<Field>();
        string _boundary;

        public void AddField(string fieldName, string value) { _fields.Add(new Field { Name = fieldName, Text = value ?? "" }); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { _fields.Add(new Field { Name = fieldName, Data = contents ?? new byte[0] }); }

        bool Multipart { get { return _fields.Exists(f => f.Data != null); } }

        internal string ContentType
        {
            get
            {
                if (!Multipart) return "application/x-www-form-urlencoded";
                if (_boundary == null) _boundary = "----UnityForm" + Guid.NewGuid().ToString("N");
                return "multipart/form-data; boundary=" + _boundary;
            }
        }

        internal byte[] Body()
        {
            var utf8 = new UTF8Encoding(false);
            if (!Multipart)
            {
                var parts = _fields.ConvertAll(f => Uri.EscapeDataString(f.Name) + "=" + Uri.EscapeDataString(f.Text));
                return utf8.GetBytes(string.Join("&", parts));
            }
            string ct = ContentType;
            var ms = new MemoryStream();
            Action<string> put = s => { byte[] b = utf8.GetBytes(s); ms.Write(b, 0, b.Length); };
            foreach (Field f in _fields)
            {
                put("--" + _boundary + "\r\n");
                if (f.Data == null)
                    put("Content-Disposition: form-data; name=\"" + f.Name + "\"\r\n\r\n" + f.Text + "\r\n");
                else
                {
                    put("Content-Disposition: form-data; name=\"" + f.Name + "\"; filename=\"file.dat\"\r\n");
                    put("Content-Type: application/octet-stream\r\n\r\n");
                    ms.Write(f.Data, 0, f.Data.Length);
                    put("\r\n");
                }
            }
            put("--" + _boundary + "--\r\n");
            return ms.ToArray();
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        internal const string Offline = "Could not connect to the server.";

        readonly ManualResetEvent _doneEvent = new ManualResetEvent(false);
        volatile bool _done, _disposed;
        byte[] _bytes;
        string _error;
        long _read, _total = -1;
        HttpWebRequest _request;

        static WWW()
        {
            ServicePointManager.DefaultConnectionLimit = 64;
            ServicePointManager.Expect100Continue = false;
        }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            if (string.IsNullOrEmpty(url)) { Finish(null, "Invalid URL"); return; }
            string lower = url.ToLowerInvariant();
            bool http = lower.StartsWith("http://") || lower.StartsWith("https://");
            // Every http and https request fails at once with the Offline message when the
            // reachability reports none, while Unity's WWW does not check reachability first.
            if (http && Application.internetReachability == NetworkReachability.NotReachable) { Finish(null, Offline); return; }
            if (!http && !lower.StartsWith("file://")) { Finish(null, "Unsupported URL: " + url); return; }
            string contentType = form == null ? null : form.ContentType;
            byte[] body = form == null ? null : form.Body();
            var t = new Thread(() =>
            {
                try
                {
                    if (http) Http(Rewrite(url), contentType, body);
                    else ReadFile(url.Substring("file://".Length));
                }
                catch (Exception e) { Finish(null, e.Message); }
            });
            t.IsBackground = true;
            t.Start();
        }

        // WWW_HOST (e.g. http://127.0.0.1:8090) replaces scheme, host and port; path and query are kept.
        internal static string Rewrite(string url)
        {
            string host = Environment.GetEnvironmentVariable("WWW_HOST");
            if (string.IsNullOrEmpty(host)) return url;
            int s = url.IndexOf("://", StringComparison.Ordinal);
            if (s < 0) return url;
            int p = url.IndexOfAny(new[] { '/', '?', '#' }, s + 3);
            string rest = p < 0 ? "/" : url.Substring(p);
            if (rest[0] != '/') rest = "/" + rest;
            return host.TrimEnd('/') + rest;
        }

        void ReadFile(string path)
        {
            if (!File.Exists(path)) { Finish(null, "Couldn't open file " + path); return; }
            using (var fs = File.OpenRead(path)) Pump(fs, fs.Length);
        }

        void Http(string url, string contentType, byte[] body)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            _request = req;
            req.Proxy = null;
            req.Method = body == null ? "GET" : "POST";
            HttpWebResponse resp;
            string error = null;
            try
            {
                if (body != null)
                {
                    req.ContentType = contentType;
                    req.ContentLength = body.Length;
                    using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e)
            {
                resp = e.Response as HttpWebResponse;
                if (resp == null)
                {
                    bool refused = e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.NameResolutionFailure;
                    Finish(null, refused ? Offline : e.Message);
                    return;
                }
                error = (int)resp.StatusCode + " " + resp.StatusDescription;
            }
            using (resp)
            using (Stream s = resp.GetResponseStream())
                Pump(s, resp.ContentLength, error);
        }

        void Pump(Stream s, long length, string error = null)
        {
            Interlocked.Exchange(ref _total, length);
            var ms = length > 0 ? new MemoryStream((int)length) : new MemoryStream();
            var buf = new byte[16384];
            int n;
            while (!_disposed && (n = s.Read(buf, 0, buf.Length)) > 0)
            {
                ms.Write(buf, 0, n);
                Interlocked.Add(ref _read, n);
            }
            Finish(ms.ToArray(), error);
        }

        void Finish(byte[] data, string error)
        {
            if (_done) return;
            _bytes = _disposed ? null : data;
            _error = error;
            _done = true;
            _doneEvent.Set();
        }

        // For the Android stand-in: waits on a worker thread.
        internal bool Wait(int milliseconds) { return _doneEvent.WaitOne(milliseconds); }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        public override bool keepWaiting { get { return !_done; } }
        public string error { get { return _done ? _error : null; } }
        public byte[] bytes { get { return _done && _bytes != null ? _bytes : new byte[0]; } }

        public float progress
        {
            get
            {
                if (_done) return 1f;
                long total = Interlocked.Read(ref _total);
                return total > 0 ? Math.Min(1f, Interlocked.Read(ref _read) / (float)total) : 0f;
            }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        /// <summary>
        /// Only the image's width and height are read here, and the texture holds no pixels, while
        /// Unity decodes the downloaded image into the texture. Data that cannot be read as an
        /// image gives a blank 8 by 8 texture.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                try
                {
                    using (var ms = new MemoryStream(bytes))
                    using (var img = System.Drawing.Image.FromStream(ms))
                        return new Texture2D(img.Width, img.Height);
                }
                catch { return new Texture2D(8, 8); }
            }
        }

        // Named after the URL's file name; length from a RIFF WAV header, else 1 s.
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            string path = url ?? "";
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            string name = Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOf('/') + 1));
            return AudioClip.FromWav(name, bytes) ?? new AudioClip(name, 1f);
        }

        public void Dispose()
        {
            _disposed = true;
            _bytes = null;
            HttpWebRequest r = _request;
            if (r != null && !_done) try { r.Abort(); } catch { }
        }
    }
}
