// Stand-in for EasyAR (the AR SDK): refuses every licence key, recognises nothing from camera frames; the phone side (Phone) says what the camera sees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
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
        /// <summary>
        /// The storage type is ignored here, so image paths are used as written and IsValid checks
        /// them against the working folder, whereas EasyAR resolves App and Assets paths against
        /// the app's persistent data and streaming assets folders.
        /// </summary>
        public static List<ImageTarget> LoadListFromJsonString(string json, StorageType type)
        {
            var list = new List<ImageTarget>();
            try
            {
                JsonData images = JsonMapper.ToObject(json)["images"];
                for (int i = 0; i < images.Count; i++)
                    list.Add(new ImageTarget { Name = images[i]["name"].ToString(), Image = images[i]["image"].ToString() });
            }
            catch (Exception e)
            {
                Debug.Log("EasyAR: bad target json: " + e.Message);
            }
            return list;
        }

        public static List<ImageTarget> LoadListFromJsonFile(string path, StorageType type)
        {
            return LoadListFromJsonString(File.Exists(path) ? File.ReadAllText(path) : string.Empty, type);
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
}
