// Stand-in for the Unity engine (UnityEngine): the player loop - scene load, frames, messages, coroutines, Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting is true (WWW derives from it).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready;
        internal bool endOfFrame, done;
    }

    // The API for the Player and the tests.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last;
        static float fixedTime;
        static int frame;

        public static IEnumerable<GameObject> Roots { get { return roots.ToArray(); } }

        // Loads <root>/Scenes/<name>.scene; objects not kept by DontDestroyOnLoad go first.
        public static void LoadScene(string name)
        {
            foreach (GameObject g in roots.ToArray()) if (!g.keep) Kill(g);
            var order = new List<GameObject>();
            foreach (GameObject r in Layout.Read(Path.Combine(Resources.Root, "Scenes", name + ".scene"), order))
            {
                r.scene = true;
                roots.Add(r);
            }
            foreach (GameObject g in order)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour) Sync((MonoBehaviour)c);
            last = clock.Elapsed.TotalSeconds;
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            // A frame's delta is capped at 0.5 s of clock time before timeScale applies, while
            // Unity caps it with Time.maximumDeltaTime, which is 1/3 s by default.
            Time.deltaTime = (float)Math.Min(now - last, 0.5) * Time.timeScale;
            last = now;
            Time.time += Time.deltaTime;
            frame++;

            Action a;
            while (posted.TryDequeue(out a)) { try { a(); } catch (Exception e) { Report(e); } }

            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour b in all)
                if (b.live && !b.started) { b.started = true; Messages.Send(b, "Start"); }
            // LateUpdate is never sent in this stub, unlike Unity, which calls it on live
            // behaviours after every Update of the frame.
            foreach (MonoBehaviour b in all)
                if (b.live && b.started) Messages.Send(b, "Update");
            // Fixed steps run after Update here, whereas Unity runs a frame's FixedUpdate calls
            // before its Update.
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour b in Behaviours())
                    if (b.live && b.started) Messages.Send(b, "FixedUpdate");
            }

            Resume(false);
            Resume(true);
            routines.RemoveAll(c => c.done);

            Object[] list = doomed.ToArray();
            doomed.Clear();
            foreach (Object o in list) Kill(o);
        }

        // Frames for that much game time, ~15 ms apart so game time runs with the clock; at least one frame.
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            var watch = Stopwatch.StartNew();
            while (true)
            {
                Frame();
                if (Time.time >= end || (Time.timeScale <= 0 && watch.Elapsed.TotalSeconds >= seconds)) break;
                Thread.Sleep(15);
            }
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.awoken && b.gameObject.activeInHierarchy) Messages.Send(b, "OnApplicationPause", paused);
        }

        // Thread-safe: runs on the main thread at the start of the next frame.
        public static void Post(Action a) { posted.Enqueue(a); }

        // Destroys every object (OnDisable/OnDestroy), clears the queues, Time back to 0.
        public static void Reset()
        {
            foreach (GameObject g in roots.ToArray()) Kill(g);
            roots.Clear();
            routines.Clear();
            doomed.Clear();
            Action a;
            while (posted.TryDequeue(out a)) { }
            Time.time = Time.deltaTime = fixedTime = 0;
            Time.timeScale = 1;
            frame = 0;
            last = clock.Elapsed.TotalSeconds;
            Resources.cache.Clear();
        }

        // Every scene object, parents first, in layout order.
        internal static List<GameObject> All()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in roots.ToArray()) Collect(r, list);
            return list;
        }

        static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.transform.children.ToArray()) Collect(c.gameObject, list);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in All())
                foreach (Component c in g.comps) if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
            return list;
        }

        // Brings a subtree's behaviours in line with activeInHierarchy: Awake, OnEnable, OnDisable.
        internal static void Refresh(GameObject g)
        {
            foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour) Sync((MonoBehaviour)c);
            foreach (Transform t in g.transform.children.ToArray()) Refresh(t.gameObject);
        }

        internal static void Sync(MonoBehaviour b)
        {
            if (b.destroyed || b.dying) return;
            GameObject g = b.gameObject;
            if (g.activeInHierarchy && !b.awoken) { b.awoken = true; Messages.Send(b, "Awake"); }
            bool want = g.activeInHierarchy && b.enabled && !b.destroyed && !b.dying;
            if (want && !b.live) { b.live = true; Messages.Send(b, "OnEnable"); }
            else if (!want && b.live) { b.live = false; Messages.Send(b, "OnDisable"); }
            if (!g.activeInHierarchy) StopRoutines(b, null);
        }

        internal static void DestroyLater(Object o)
        {
            if (o != null && !doomed.Contains(o)) doomed.Add(o);
        }

        // OnDisable, then OnDestroy, for the object's behaviours (a GameObject's whole subtree).
        internal static void Kill(Object o)
        {
            if ((object)o == null || o.destroyed || o.dying) return;
            if (o is Transform) { Debug.Log("Destroying the transform component is not permitted."); return; }
            var go = o as GameObject;
            var list = new List<GameObject>();
            if (go != null) Collect(go, list);
            var bs = new List<MonoBehaviour>();
            if (o is MonoBehaviour) bs.Add((MonoBehaviour)o);
            foreach (GameObject g in list)
            {
                g.dying = true;
                foreach (Component c in g.comps) if (c is MonoBehaviour) bs.Add((MonoBehaviour)c);
            }
            foreach (MonoBehaviour b in bs) { b.dying = true; if (b.live) { b.live = false; Messages.Send(b, "OnDisable"); } }
            foreach (MonoBehaviour b in bs) { if (b.awoken) Messages.Send(b, "OnDestroy"); StopRoutines(b, null); }
            if (go != null) go.transform.Detach();
            else if (o is Component) ((Component)o).gameObject.comps.Remove((Component)o);
            foreach (GameObject g in list) foreach (Component c in g.comps) c.destroyed = true;
            foreach (GameObject g in list) g.destroyed = true;
            o.destroyed = true;
        }

        // Runs the routine to its first yield now (as Unity does).
        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator e, string name)
        {
            if (e == null) return null;
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, name = name };
            c.stack.Push(e);
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour b, string name)
        {
            foreach (Coroutine c in routines)
                if (ReferenceEquals(c.owner, b) && (name == null || c.name == name)) c.done = true;
        }

        // Coroutines whose wait is over (endOfFrame: those waiting for the end of the frame); those of an
        // inactive or destroyed owner end.
        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done || c.endOfFrame != endOfFrame) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                bool ready;
                try { ready = endOfFrame || c.ready(); }
                catch (Exception e) { Report(e); c.done = true; continue; }
                if (ready) Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                IEnumerator e = c.stack.Peek();
                object v;
                try
                {
                    bool more = e.MoveNext();
                    if (c.done) return;
                    if (!more)
                    {
                        c.stack.Pop();
                        if (c.stack.Count == 0) { c.done = true; return; }
                        continue;
                    }
                    v = e.Current;
                }
                catch (Exception x) { Report(x); c.done = true; return; }

                var custom = v as CustomYieldInstruction;
                if (custom == null && v is IEnumerator) { c.stack.Push((IEnumerator)v); continue; }
                int f = frame;
                c.endOfFrame = v is WaitForEndOfFrame;
                if (v is WaitForSeconds)
                {
                    float until = Time.time + ((WaitForSeconds)v).seconds;
                    c.ready = () => Time.time >= until;
                }
                else if (custom != null) c.ready = () => frame > f && !custom.keepWaiting;
                else if (v is Coroutine) { var other = (Coroutine)v; c.ready = () => other.done; }
                else c.ready = () => frame > f;
                return;
            }
        }

        // Like Unity's console: an exception from a script is logged and the loop goes on.
        internal static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string st = e.StackTrace ?? "";
            int cut = st.IndexOf("  at (wrapper managed-to-native) System.Reflection", StringComparison.Ordinal);
            // An exception reaches logMessageReceived as LogType.Log, with its trace inside the
            // message and an empty stack trace, where Unity reports it as LogType.Exception with
            // the trace passed apart.
            Debug.Log(e.GetType().Name + ": " + e.Message + "\n" + (cut > 0 ? st.Substring(0, cut).TrimEnd() : st));
        }
    }

    // Messages by name, found by reflection (private too) and cached per type.
    static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + args;
            MethodInfo found;
            if (cache.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == args) { found = m; break; }
            return cache[key] = found;
        }

        internal static void Send(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), name, args.Length);
            if (m == null) return;
            object r = Invoke(b, m, args);
            if (name == "Start" && r is IEnumerator) b.StartCoroutine((IEnumerator)r);
        }

        internal static object Invoke(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            try { return m.Invoke(b, args.Length == 0 ? null : args); }
            catch (Exception e) { PlayerLoop.Report(e); return null; }
        }
    }
}
