// Stand-in for the Unity engine (UnityEngine): the phone itself - Application, Screen, SleepTimeout, PlayerPrefs, Debug, Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    // Portrait starts at 1, as in Unity, so a field left at the enum default differs from every orientation.
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static volatile NetworkReachability _reach = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// These are fixed answers: always Android on a phone, never the editor, and version always
        /// "1.0.0", where Unity reports the device it runs on and the project's own version.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return "1.0.0"; } }

        // The phone switches this (offline / online).
        public static NetworkReachability internetReachability { get { return _reach; } set { _reach = value; } }

        // Read from PERSISTENT_DATA_PATH each time, created when missing.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".picturebook");
                p = Path.GetFullPath(p).TrimEnd('/', '\\');
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// This only logs the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        static readonly object _lock = new object();

        public static void Log(object message)
        {
            string line = message == null ? "Null" : message.ToString();
            lock (_lock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
                // The stack trace given to logMessageReceived is always empty here, and only
                // Debug.Log exists, so every message reaches listeners as LogType.Log.
                Application.RaiseLog(line, "", LogType.Log);
            }
        }
    }

    public static class Screen
    {
        static volatile ScreenOrientation _orientation = ScreenOrientation.Portrait;

        static bool Landscape
        {
            get { return _orientation == ScreenOrientation.LandscapeLeft || _orientation == ScreenOrientation.LandscapeRight; }
        }

        /// <summary>
        /// The screen is a fixed 1080 by 1920, swapped in landscape, where Unity reports the real
        /// display size.
        /// </summary>
        public static int width { get { return Landscape ? 1920 : 1080; } }
        public static int height { get { return Landscape ? 1080 : 1920; } }
        public static ScreenOrientation orientation { get { return _orientation; } set { _orientation = value; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    // Kept in <persistentDataPath>/playerprefs.txt, one "s:key=value" or "i:key=value" a line, key and value
    // %-escaped; re-read when persistentDataPath changes, written on each Set.
    public static class PlayerPrefs
    {
        static readonly object _lock = new object();
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        static string _file;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static void Load()
        {
            string f = FilePath;
            if (f == _file) return;
            _file = f;
            _values.Clear();
            if (!File.Exists(f)) return;
            foreach (string line in File.ReadAllLines(f, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (line.Length < 3 || line[1] != ':' || eq < 0) continue;
                string key = Uri.UnescapeDataString(line.Substring(2, eq - 2)), val = Uri.UnescapeDataString(line.Substring(eq + 1));
                int n;
                if (line[0] != 'i') _values[key] = val;
                else if (int.TryParse(val, out n)) _values[key] = n;
            }
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (var kv in _values)
                sb.Append(kv.Value is int ? "i:" : "s:").Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value.ToString())).Append('\n');
            File.WriteAllText(_file, sb.ToString(), new UTF8Encoding(false));
        }

        static void Set(string key, object value)
        {
            lock (_lock) { Load(); _values[key] = value; Write(); }
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }

        static object Get(string key)
        {
            lock (_lock) { Load(); object v; return _values.TryGetValue(key, out v) ? v : null; }
        }

        public static string GetString(string key, string defaultValue = "") { return Get(key) as string ?? defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { object v = Get(key); return v is int ? (int)v : defaultValue; }
        public static void DeleteAll() { lock (_lock) { Load(); _values.Clear(); Write(); } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] _touches = new Touch[0];

        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }

        // Phone side: these touches stay until replaced (no arguments = no finger down).
        public static void SetTouches(params Touch[] t) { _touches = t == null ? new Touch[0] : (Touch[])t.Clone(); }
    }
}
