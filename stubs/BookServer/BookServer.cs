// Stand-in for the book server, the activation server and the scoring service: HttpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;

public class BookServer
{
    const string AesKey = "YOUR_AES_KEY_16B", Account = "demo_user", Password = "YOUR_PASSWORD";
    const string AppKey = "YOUR_APP_KEY", AppSecret = "YOUR_APP_SECRET";
    static readonly string[][] Catalogue =
    {
        new[] { "9787000000001", "小熊的一天" }, new[] { "9787000000002", "月亮船" },
        new[] { "9787000000003", "好饿的毛毛虫" }, new[] { "9787000000004", "小蝌蚪找妈妈" },
        new[] { "2300000000001", "认知卡片" }, new[] { "2210000000001", "立体模型卡" },
    };
    static byte[] _jpeg;

    readonly string _latestVersion;
    readonly HashSet<string> _tokens = new HashSet<string>();
    readonly Dictionary<string, int> _versions = new Dictionary<string, int>();
    HttpListener _listener;

    public int Port { get; private set; }

    public BookServer(int port, string latestVersion)
    {
        Port = port;
        _latestVersion = latestVersion;
    }

    public static int GetFreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void SetVersion(string isbn, int n)
    {
        lock (_versions) _versions[isbn] = n;
    }

    public void Start()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        _listener.Start();
        var listener = _listener;
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }) { IsBackground = true, Name = "BookServer" }.Start();
    }

    public void Stop()
    {
        if (_listener == null) return;
        try { _listener.Close(); } catch (Exception) { }
        _listener = null;
    }

    public static void Main(string[] args)
    {
        int port = 8090;
        string version = "1.0.0";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--latest-version") version = args[++i];
        }
        new BookServer(port, version).Start();
        Console.WriteLine("BookServer listening on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string path = req.Url.AbsolutePath;
        string result;
        try { result = Route(ctx, path, ReadForm(req)); }
        catch (Exception e) { result = Status(ctx.Response, 500, e.Message); }
        Console.WriteLine("[server] " + req.HttpMethod + " " + path + " -> " + result);
        try { ctx.Response.Close(); } catch (Exception) { }
    }

    string Route(HttpListenerContext ctx, string path, Dictionary<string, byte[]> f)
    {
        var res = ctx.Response;
        string p = path.TrimEnd('/');
        if (p.EndsWith("user/apiauth")) return SignIn(res, f);
        if (p.EndsWith("app/getBookInfoByIbsn"))
        {
            string token = Field(f, "token"), isbn = Field(f, "isbn");
            bool known;
            lock (_tokens) known = token != null && _tokens.Contains(token);
            if (!known) return Reply(res, 1001, "token无效", null);
            string[] book = Find(isbn);
            if (book == null) return Reply(res, 1001, "没有该图书", null);
            var baseInfo = new JsonData();
            baseInfo["version"] = "V" + VersionOf(isbn);
            var data = new JsonData();
            data["baseInfo"] = baseInfo;
            data["downloadUrl"] = "http://127.0.0.1:" + Port + "/books/" + isbn + ".zip";
            return Reply(res, 1000, "成功", data);
        }
        if (p.EndsWith("bookmall/checkIsbn"))
            return Reply(res, 1000, "成功", new JsonData(Find(Field(f, "isbn")) != null));
        // Every activation code is refused with code 1001 and no data, so no activation can
        // succeed against this server, unlike a real activation service, which accepts valid
        // codes.
        if (p.EndsWith("CDKEY/regist")) return Reply(res, 1001, "激活码无效", null);
        if (p.EndsWith("software/getSoftwareByName_V2") || p.EndsWith("software/getSoftwareByNameV2"))
        {
            var data = new JsonData();
            data["version"] = _latestVersion;
            data["fileUrl"] = "http://127.0.0.1:" + Port + "/app/latest.apk";
            return Reply(res, 1000, "成功", data);
        }
        if (p.EndsWith("api/english")) return Score(res, f);
        // The update download is 64 KB of zero bytes, not an installable Android package, so only
        // the size and the content type match a real download.
        if (p == "/app/latest.apk") return Send(res, new byte[64 * 1024], "application/vnd.android.package-archive");
        if (p.StartsWith("/books/") && p.EndsWith(".zip"))
        {
            string isbn = p.Substring(7, p.Length - 11);
            string[] book = Find(isbn);
            if (book == null) return Status(res, 404, "");
            return Send(res, MakeBook(book), "application/zip");
        }
        return Status(res, 404, "");
    }

    string SignIn(HttpListenerResponse res, Dictionary<string, byte[]> f)
    {
        string account = Decrypt(Field(f, "account")), pwd = Decrypt(Field(f, "pwd"));
        if (account == null || pwd == null) return Reply(res, 1002, "数据格式错误", null);
        if (account != Account || pwd != Password) return Reply(res, 1001, "账号或密码错误", null);
        string token = Guid.NewGuid().ToString("N");
        lock (_tokens) _tokens.Add(token);
        var data = new JsonData();
        data["token"] = Encrypt(token);
        return Reply(res, 1000, "成功", data);
    }

    string Score(HttpListenerResponse res, Dictionary<string, byte[]> f)
    {
        string appKey = Field(f, "appKey"), stamp = Field(f, "timeStamp"), sig = Field(f, "sig");
        if (appKey != AppKey || sig == null || sig != Sha1(appKey + stamp + AppSecret))
            return Reply(res, 1001, "签名错误", null);
        byte[] wav;
        f.TryGetValue("audioFile", out wav);
        if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF"
            || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            return Reply(res, 1001, "音频格式错误", null);
        // Score = share of the 16-bit samples after the 44-byte header that are not silent: 0 for silence.
        int samples = Math.Max(0, (wav.Length - 44) / 2), loud = 0;
        for (int i = 0; i < samples; i++)
            if (Math.Abs(BitConverter.ToInt16(wav, 44 + i * 2)) > 328) loud++;
        var data = new JsonData();
        data["score"] = samples == 0 ? 0 : loud * 100 / samples;
        return Reply(res, 1000, "成功", data);
    }

    int VersionOf(string isbn)
    {
        int v;
        lock (_versions) return _versions.TryGetValue(isbn, out v) ? v : 1;
    }

    static string[] Find(string isbn)
    {
        foreach (var b in Catalogue) if (b[0] == isbn) return b;
        return null;
    }

    byte[] MakeBook(string[] book)
    {
        string isbn = book[0], bookId = "10" + Array.IndexOf(Catalogue, book);
        var baseInfo = new JsonData();
        baseInfo["bookId"] = bookId;
        baseInfo["bookName"] = book[1];
        baseInfo["isbn"] = isbn;
        baseInfo["version"] = "V" + VersionOf(isbn);
        var music = new JsonData();
        music.SetJsonType(JsonType.Array);
        for (int n = 1; n <= 4; n++)
        {
            var page = new JsonData();
            page["dataId"] = isbn + "-" + n;
            page["startTime"] = ((n - 1) * 2000).ToString();
            page["endTime"] = (n * 2000 - 500).ToString();
            page["dataPath"] = "/" + bookId + "/music/" + isbn + ".mp3";
            var imgs = new JsonData();
            imgs.Add("/" + bookId + "/img/" + isbn + "_" + n + ".jpg");
            page["readImgPath"] = imgs;
            music.Add(page);
        }
        var config = new JsonData();
        config["baseInfo"] = baseInfo;
        config["musicInfo"] = music;

        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            Put(zip, isbn + "/config.json", Encoding.UTF8.GetBytes(ToJson(config)));
            // The pages are five copies of one blank white 64×64 JPEG (made once by Jpeg and
            // cached), and the music entry is 256 zero bytes, so the images carry no page art and
            // the MP3 plays no audio.
            for (int n = 0; n <= 4; n++) Put(zip, isbn + "/img/" + isbn + "_" + n + ".jpg", Jpeg());
            Put(zip, isbn + "/music/" + isbn + ".mp3", new byte[256]);
        }
        byte[] bytes = ms.ToArray();
        for (int i = 0; i < bytes.Length; i++) bytes[i] ^= 10;
        return bytes;
    }

    static void Put(ZipArchive zip, string name, byte[] data)
    {
        using (var s = zip.CreateEntry(name).Open()) s.Write(data, 0, data.Length);
    }

    static byte[] Jpeg()
    {
        lock (Catalogue)
        {
            if (_jpeg != null) return _jpeg;
            using (var bmp = new Bitmap(64, 64))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.White);
                bmp.Save(ms, ImageFormat.Jpeg);
                return _jpeg = ms.ToArray();
            }
        }
    }

    static string Reply(HttpListenerResponse res, int code, string desc, JsonData data)
    {
        var j = new JsonData();
        j["code"] = code;
        j["desc"] = desc;
        if (data != null) j["data"] = data;
        Send(res, Encoding.UTF8.GetBytes(ToJson(j)), "application/json; charset=utf-8");
        return code.ToString();
    }

    // LitJson writes non-ASCII as \uXXXX; the Chinese text is kept readable instead.
    static string ToJson(JsonData j)
    {
        return Regex.Replace(j.ToJson(), @"(?<!\\)\\u([0-9A-Fa-f]{4})", m =>
        {
            int c = Convert.ToInt32(m.Groups[1].Value, 16);
            return c < 0x80 || (c >= 0xD800 && c < 0xE000) ? m.Value : ((char)c).ToString();
        });
    }

    static string Send(HttpListenerResponse res, byte[] body, string type)
    {
        res.ContentType = type;
        res.ContentLength64 = body.Length;
        res.OutputStream.Write(body, 0, body.Length);
        return res.StatusCode.ToString();
    }

    static string Status(HttpListenerResponse res, int status, string text)
    {
        res.StatusCode = status;
        Send(res, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
        return status.ToString();
    }

    static string Field(Dictionary<string, byte[]> f, string name)
    {
        byte[] v;
        return f.TryGetValue(name, out v) ? Encoding.UTF8.GetString(v) : null;
    }

    // Form fields of an application/x-www-form-urlencoded or multipart/form-data body (binary parts kept as bytes).
    static Dictionary<string, byte[]> ReadForm(HttpListenerRequest req)
    {
        var f = new Dictionary<string, byte[]>();
        if (!req.HasEntityBody) return f;
        var ms = new MemoryStream();
        req.InputStream.CopyTo(ms);
        byte[] body = ms.ToArray();
        string type = req.ContentType ?? "";
        int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
        {
            string boundary = type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(body, delim, start);
                if (headEnd < 0 || next < 0) break;
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int end = next - 2; // the CRLF before the next delimiter
                int n = head.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                if (n >= 0 && end >= headEnd + 4)
                {
                    string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                    var v = new byte[end - headEnd - 4];
                    Buffer.BlockCopy(body, headEnd + 4, v, 0, v.Length);
                    f[name] = v;
                }
                pos = next;
            }
            return f;
        }
        foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
            f[Unescape(k)] = Encoding.UTF8.GetBytes(Unescape(v));
        }
        return f;
    }

    static string Unescape(string s)
    {
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    static int IndexOf(byte[] hay, byte[] needle, int from)
    {
        for (int i = from; i <= hay.Length - needle.Length; i++)
        {
            int j = 0;
            while (j < needle.Length && hay[i + j] == needle[j]) j++;
            if (j == needle.Length) return i;
        }
        return -1;
    }

    static ICryptoTransform Aes128(bool encrypt)
    {
        var aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes(AesKey), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };
        return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
    }

    static string Encrypt(string plain)
    {
        byte[] b = Encoding.UTF8.GetBytes(plain);
        return Convert.ToBase64String(Aes128(true).TransformFinalBlock(b, 0, b.Length));
    }

    static string Decrypt(string cipher)
    {
        if (string.IsNullOrEmpty(cipher)) return null;
        try
        {
            byte[] b = Convert.FromBase64String(cipher);
            return Encoding.UTF8.GetString(Aes128(false).TransformFinalBlock(b, 0, b.Length));
        }
        catch (Exception) { return null; }
    }

    static string Sha1(string s)
    {
        using (var sha = SHA1.Create())
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
    }
}
