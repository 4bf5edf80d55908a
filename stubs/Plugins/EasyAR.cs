// Stand-in for EasyAR (the AR SDK): refuses every licence key, recognises nothing from camera frames; the phone side (Phone) says what the camera sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace EasyAR
{
    public class ARBuilder
    {
        static ARBuilder instance;
        public static ARBuilder Instance { get { return instance ?? (instance = new ARBuilder()); } }

        public List<ARCameraBaseBehaviour> ARCameraBehaviours { get { return Scene.All<ARCameraBaseBehaviour>(); } }

        public bool InitializeEasyAR(string key)
        {
            Debug.Log("EasyAR: licence key refused (" + (string.IsNullOrEmpty(key) ? "no key" : key.Length + " characters") + "), running without a licence");
            return false;
        }

        public bool EasyBuild()
        {
            return true;
        }
    }

    public class ARCameraBaseBehaviour : MonoBehaviour
    {
        public event Action<ARCameraBaseBehaviour, string> TextMessage;

        internal bool RaiseText(string text)
        {
            var handler = TextMessage;
            if (handler == null) return false;
            handler(this, text);
            return true;
        }
    }

    public class ARCameraBehaviour : ARCameraBaseBehaviour { }

    public class CameraDeviceBaseBehaviour : MonoBehaviour
    {
        public enum DeviceType { Auto, CameraMain, CameraFront }
    }

    public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour
    {
        public DeviceType CameraDeviceType { get; set; }

        public bool OpenAndStart() { return true; }
        public bool StopAndClose() { return true; }
    }

    public class ImageTrackerBehaviour : MonoBehaviour
    {
        internal readonly List<ImageTargetBehaviour> targets = new List<ImageTargetBehaviour>();
        public bool IsTracking { get; private set; }

        public bool StartTrack() { IsTracking = true; return true; }
        public bool StopTrack() { IsTracking = false; return true; }

        public bool UnloadImageTargetBehaviour(ImageTargetBehaviour t)
        {
            if ((object)t == null) return false;
            return targets.Remove(t);
        }

        // The names of the targets this tracker holds, in load order.
        public List<string> TargetNames { get { targets.RemoveAll(t => t == null); return targets.Select(t => t.Target.Name).ToList(); } }
    }

    public enum StorageType { App, Assets, Absolute }

    public class ImageTarget
    {
        public string Name { get; set; }
        public string Image { get; set; }
        public bool IsValid { get { return !string.IsNullOrEmpty(Image) && File.Exists(Image); } }
    }

    public class ImageTargetBaseBehaviour : MonoBehaviour
    {
        public static List<ImageTarget> LoadListFromJsonString(string json, StorageType type)
        {
            return Load(json, type, null);
        }

        public static List<ImageTarget> LoadListFromJsonFile(string path, StorageType type)
        {
            string file = Resolve(path, type, null);
            if (!File.Exists(file))
            {
                Debug.Log("EasyAR: target json not found: " + path);
                return new List<ImageTarget>();
            }
            return Load(File.ReadAllText(file), type, Path.GetDirectoryName(file));
        }

        static List<ImageTarget> Load(string json, StorageType type, string dir)
        {
            var list = new List<ImageTarget>();
            try
            {
                var root = new Json(json).Parse() as Dictionary<string, object>;
                var images = root != null && root.ContainsKey("images") ? root["images"] as List<object> : null;
                if (images == null) throw new FormatException("no \"images\" array");
                foreach (var o in images.OfType<Dictionary<string, object>>())
                {
                    object image, name;
                    o.TryGetValue("image", out image);
                    o.TryGetValue("name", out name);
                    list.Add(new ImageTarget { Name = name as string, Image = image == null ? null : Resolve((string)image, type, dir) });
                }
            }
            catch (Exception e)
            {
                Debug.Log("EasyAR: bad target json: " + e.Message);
            }
            return list;
        }

        // Absolute paths are kept; a relative one is under the json file's folder, persistentDataPath (App)
        // or the app's folder (Assets).
        static string Resolve(string path, StorageType type, string dir)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path)) return path;
            if (type == StorageType.App) return Path.Combine(Application.persistentDataPath, path);
            if (type == StorageType.Assets) return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            return dir == null ? path : Path.Combine(dir, path);
        }
    }

    public class ImageTargetBehaviour : ImageTargetBaseBehaviour
    {
        ImageTrackerBehaviour tracker;
        public ImageTarget Target { get; private set; }
        public event Action<ImageTargetBehaviour, bool> TargetLoad;
        public event Action<ImageTargetBehaviour> TargetFound;

        public bool Bind(ImageTrackerBehaviour t)
        {
            tracker = t;
            return t != null;
        }

        // Loads a frame later: a valid target joins the bound tracker, then TargetLoad tells whether it loaded.
        public bool SetupWithTarget(ImageTarget target)
        {
            Target = target;
            PlayerLoop.Post(() =>
            {
                if (this == null || Target != target) return;
                bool valid = target != null && target.IsValid;
                if (valid && tracker != null && !tracker.targets.Contains(this)) tracker.targets.Add(this);
                var handler = TargetLoad;
                if (handler != null) handler(this, valid);
            });
            return true;
        }

        internal void RaiseFound()
        {
            var handler = TargetFound;
            if (handler != null) handler(this);
        }
    }

    public class CloudRecognizerBehaviour : MonoBehaviour
    {
        public bool IsRunning { get; private set; }
        public event Action<string> TargetRecognized;

        public bool StartRecognition() { IsRunning = true; return true; }
        public bool StopRecognition() { IsRunning = false; return true; }

        internal bool Raise(string name)
        {
            var handler = TargetRecognized;
            if (handler == null) return false;
            handler(name);
            return true;
        }
    }

    public static class Engine
    {
        public static bool Paused { get; private set; }

        public static void Pause() { Paused = true; Debug.Log("EasyAR: engine paused"); }
        public static void Resume() { Paused = false; Debug.Log("EasyAR: engine resumed"); }
    }

    // The phone side: what the camera sees. Each returns whether something received it.
    public static class Phone
    {
        // A target of that name held by a tracking tracker is found; else running cloud recognisers report the name.
        public static bool See(string name)
        {
            if (Engine.Paused) return false;
            foreach (var tracker in Scene.All<ImageTrackerBehaviour>().Where(t => t.IsTracking))
            {
                tracker.targets.RemoveAll(t => t == null);
                var target = tracker.targets.FirstOrDefault(t => t.Target.Name == name);
                if (target != null) { target.RaiseFound(); return true; }
            }
            bool got = false;
            foreach (var cloud in Scene.All<CloudRecognizerBehaviour>().Where(c => c.IsRunning))
                got |= cloud.Raise(name);
            return got;
        }

        // The AR cameras read a code with that text.
        public static bool Scan(string text)
        {
            if (Engine.Paused) return false;
            bool got = false;
            foreach (var camera in Scene.All<ARCameraBaseBehaviour>())
                got |= camera.RaiseText(text);
            return got;
        }
    }

    static class Scene
    {
        // Enabled behaviours of active objects, in scene order.
        public static List<T> All<T>() where T : Behaviour
        {
            var found = new List<T>();
            foreach (var root in PlayerLoop.Roots.ToList()) Walk(root.transform, found);
            return found;
        }

        static void Walk<T>(Transform t, List<T> found) where T : Behaviour
        {
            if (t == null || !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.GetComponents<T>().Where(b => b != null && b.enabled));
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), found);
        }
    }

    // A small JSON reader: objects, arrays, strings with escapes, numbers, true/false/null.
    class Json
    {
        readonly string s;
        int i;
        public Json(string text) { s = text ?? ""; }

        public object Parse()
        {
            object v = Value();
            Skip();
            if (i < s.Length) throw Error("text after the end");
            return v;
        }

        Exception Error(string what) { return new FormatException(what + " at " + i); }

        void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        void Expect(char c)
        {
            Skip();
            if (i >= s.Length || s[i] != c) throw Error("expected '" + c + "'");
            i++;
        }

        object Value()
        {
            Skip();
            if (i >= s.Length) throw Error("unexpected end");
            char c = s[i];
            if (c == '{')
            {
                var o = new Dictionary<string, object>();
                i++; Skip();
                if (i < s.Length && s[i] == '}') { i++; return o; }
                while (true)
                {
                    Skip();
                    string key = Str();
                    Expect(':');
                    o[key] = Value();
                    Skip();
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    Expect('}');
                    return o;
                }
            }
            if (c == '[')
            {
                var a = new List<object>();
                i++; Skip();
                if (i < s.Length && s[i] == ']') { i++; return a; }
                while (true)
                {
                    a.Add(Value());
                    Skip();
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    Expect(']');
                    return a;
                }
            }
            if (c == '"') return Str();
            foreach (var lit in new[] { "true", "false", "null" })
                if (string.CompareOrdinal(s, i, lit, 0, lit.Length) == 0) { i += lit.Length; return lit == "null" ? null : (object)(lit == "true"); }
            int start = i;
            while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
            double d;
            if (i == start || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw Error("unexpected character");
            return d;
        }

        string Str()
        {
            if (i >= s.Length || s[i] != '"') throw Error("expected a string");
            i++;
            var b = new StringBuilder();
            while (true)
            {
                if (i >= s.Length) throw Error("unterminated string");
                char c = s[i++];
                if (c == '"') return b.ToString();
                if (c != '\\') { b.Append(c); continue; }
                if (i >= s.Length) throw Error("unterminated string");
                char e = s[i++];
                switch (e)
                {
                    case 'n': b.Append('\n'); break;
                    case 't': b.Append('\t'); break;
                    case 'r': b.Append('\r'); break;
                    case 'b': b.Append('\b'); break;
                    case 'f': b.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length) throw Error("bad \\u escape");
                        b.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
                        i += 4;
                        break;
                    default: b.Append(e); break; // \" \\ \/
                }
            }
        }
    }
}
