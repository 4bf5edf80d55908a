// Stand-in for the Unity engine (UnityEngine): the Android Java side - AndroidJavaObject/AndroidJavaClass with the util class and UnityPlayer.currentActivity.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal const string Util = "cn.selvirel.unityutils.Util";
        internal const string Player = "com.unity3d.player.UnityPlayer";
        internal const string Activity = "com.unity3d.player.UnityPlayerActivity";

        readonly string _className;

        /// <summary>
        /// No Java object is created and any class name is accepted, so a wrong name fails only
        /// when a member is used, whereas Unity throws from the constructor when the Java class
        /// cannot be found.
        /// </summary>
        public AndroidJavaObject(string className) { _className = className; }

        public void Call(string methodName, params object[] args)
        {
            if (_className == Activity && methodName == "getPermiss")
                Phone.GetPermiss(Arg(args, 0), Arg(args, 1));
            else
                throw Missing(methodName);
        }

        internal Exception Missing(string member)
        {
            // Unity raises an AndroidJavaException when the Java side has no such member; this
            // stub raises an InvalidOperationException that only names one in its message, so a
            // catch of AndroidJavaException will not see it.
            return new InvalidOperationException("AndroidJavaException: java.lang.NoSuchMethodError: " + _className + "." + member);
        }

        internal string ClassName { get { return _className; } }

        internal static string Arg(object[] args, int i)
        {
            return args != null && i < args.Length && args[i] != null ? args[i].ToString() : null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

        public T GetStatic<T>(string fieldName)
        {
            if (ClassName == Player && fieldName == "currentActivity") return (T)(object)new AndroidJavaObject(Activity);
            throw Missing(fieldName);
        }

        object Invoke(string m, object[] a)
        {
            if (ClassName == Util)
            {
                switch (m)
                {
                    case "getDeviceModel": return "Mono Phone";
                    case "getUniqueId": return Phone.UniqueId();
                    case "checkUpdate": Phone.CheckUpdate(Arg(a, 0), Arg(a, 1), Arg(a, 2), Arg(a, 3)); return null;
                    case "downApkInstall": Phone.DownApkInstall(Arg(a, 0), Arg(a, 1), Arg(a, 2)); return null;
                    case "saveAlbum": Debug.Log("saveAlbum: " + Arg(a, 0)); return null;
                }
            }
            throw Missing(m);
        }
    }

    // What the phone's Java side does for the util class and the activity.
    static class Phone
    {
        static readonly object _lock = new object();

        // The grant of READ_PHONE_STATE and the device id it unlocks, kept together in one file.
        static string IdFile { get { return Path.Combine(Application.persistentDataPath, "android_device_id.txt"); } }

        internal static string UniqueId()
        {
            lock (_lock) return File.Exists(IdFile) ? File.ReadAllText(IdFile).Trim() : "";
        }

        internal static void GetPermiss(string objName, string method)
        {
            lock (_lock)
                if (!File.Exists(IdFile)) File.WriteAllText(IdFile, Guid.NewGuid().ToString("N"));
            Send(objName, method, "android.permission.READ_PHONE_STATE|true");
        }

        // Delivered on the main thread at the next frame, as UnitySendMessage does.
        static void Send(string objName, string method, string text)
        {
            PlayerLoop.Post(() =>
            {
                GameObject go = GameObject.Find(objName);
                if (go == null) Debug.Log("SendMessage: object " + objName + " not found!");
                else go.SendMessage(method, text);
            });
        }

        static void Worker(Action a)
        {
            var t = new Thread(() =>
            {
                try { a(); }
                catch (Exception e) { Debug.Log("android: " + e.Message); }
            });
            t.IsBackground = true;
            t.Start();
        }

        internal static void CheckUpdate(string url, string appName, string objName, string method)
        {
            Worker(() =>
            {
                var form = new WWWForm();
                form.AddField("name", appName ?? "");
                var www = new WWW(url, form);
                www.Wait(Timeout.Infinite);
                if (www.error != null) { Debug.Log("checkUpdate failed: " + www.error); return; }
                string json = www.text;
                Match v = Regex.Match(json, "\"version\"\\s*:\\s*\"?([0-9][0-9.]*)");
                Match f = Regex.Match(json, "\"fileUrl\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                if (!v.Success || !f.Success) { Debug.Log("checkUpdate: no version in reply"); return; }
                if (Newer(v.Groups[1].Value, Application.version))
                    Send(objName, method, Regex.Unescape(f.Groups[1].Value));
            });
        }

        static bool Newer(string a, string b)
        {
            string[] x = a.Split('.'), y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p = 0, q = 0;
                if (i < x.Length) int.TryParse(x[i], out p);
                if (i < y.Length) int.TryParse(y[i], out q);
                if (p != q) return p > q;
            }
            return false;
        }

        // Sends the download progress as percentages "0".."100"; installing is not done.
        internal static void DownApkInstall(string url, string objName, string method)
        {
            if (string.IsNullOrEmpty(url)) { Debug.Log("downApkInstall: no url"); return; }
            Worker(() =>
            {
                var www = new WWW(url);
                int sent = 0;
                Send(objName, method, "0");
                while (true)
                {
                    bool done = www.Wait(50);
                    if (done && www.error != null) { Debug.Log("downApkInstall failed: " + www.error); return; }
                    int pct = done ? 100 : Math.Min(99, (int)(www.progress * 100));
                    if (pct != sent) Send(objName, method, (sent = pct).ToString());
                    if (done) break;
                }
                Debug.Log("downApkInstall: " + www.bytes.Length + " bytes from " + url);
            });
        }
    }
}
