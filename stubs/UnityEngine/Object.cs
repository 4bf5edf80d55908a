// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, dying;
        string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original as GameObject;
            var comp = original as Component;
            var map = new Dictionary<Object, Object>();
            // A null original fails here with a NullReferenceException, unlike Unity, which throws
            // an ArgumentException when asked to instantiate null.
            GameObject root = Cloner.Tree(go ?? comp.gameObject, null, map);
            Cloner.Fields(map);
            root.name += "(Clone)";
            root.scene = true;
            PlayerLoop.roots.Add(root);
            PlayerLoop.Refresh(root);
            return go != null ? (T)(Object)root : (T)map[comp];
        }

        public static void Destroy(Object o) { PlayerLoop.DestroyLater(o); }
        public static void DestroyImmediate(Object o) { PlayerLoop.Kill(o); }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
            // This keeps the root of whatever tree the object sits in, whereas Unity keeps only
            // root objects and logs a warning when given a child.
            if (go != null) go.Root.keep = true;
        }

        // Active objects only; a Behaviour must be enabled.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject g in PlayerLoop.All())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.comps)
                    if (c is T && (!(c is Behaviour) || ((Behaviour)c).enabled)) return c as T;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true, scene, keep;

        public GameObject(string name) : this(name, true) { }

        // scene = false makes a template (a prefab or a layout being read): never active, gets no messages.
        internal GameObject(string name, bool scene)
        {
            this.name = name;
            // Every object gets a RectTransform in this stub, where Unity gives a plain new
            // GameObject a Transform; that is why casting any transform to RectTransform, as
            // Cloner.Tree does, never fails here.
            var t = new RectTransform();
            t.gameObject = this;
            comps.Add(t);
            transform = t;
            this.scene = scene;
            if (scene) PlayerLoop.roots.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : scene); }
        }

        internal GameObject Root { get { Transform t = transform; while (t.parent != null) t = t.parent; return t.gameObject; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            PlayerLoop.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            comps.Add(c);
            if (c is MonoBehaviour && activeInHierarchy) PlayerLoop.Sync((MonoBehaviour)c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in comps) if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        // Active objects only; "a/b/c" is a path from a root.
        public static GameObject Find(string nameOrPath)
        {
            string path = nameOrPath.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject g in slash < 0 ? PlayerLoop.All() : new List<GameObject>(PlayerLoop.roots))
            {
                if (slash < 0) { if (g.name == path && g.activeInHierarchy) return g; continue; }
                if (g.name != path.Substring(0, slash)) continue;
                Transform t = g.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // Calls the method (public or private) on every MonoBehaviour of an active object, right now.
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (Component c in comps.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b.destroyed) continue;
                MethodInfo m = Messages.Find(b.GetType(), methodName, 1);
                if (m != null) { found = true; Messages.Invoke(b, m, value); continue; }
                m = Messages.Find(b.GetType(), methodName, 0);
                if (m != null) { found = true; Messages.Invoke(b, m); }
            }
            if (!found) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour && gameObject.activeInHierarchy) PlayerLoop.Sync((MonoBehaviour)this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // awoken: Awake was sent; live: OnEnable was sent (and no OnDisable since); started: Start was sent.
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartRoutine(this, routine, null); }

        // Unity's by-name form: a method with no parameter or one, stopped by StopCoroutine(name).
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, 1);
            object r = m != null ? m.Invoke(this, new[] { value }) : null;
            if (m == null && (m = Messages.Find(GetType(), methodName, 0)) != null) r = m.Invoke(this, null);
            if (m == null) { Debug.Log("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return PlayerLoop.StartRoutine(this, r as IEnumerator, methodName);
        }

        public void StopCoroutine(string methodName) { PlayerLoop.StopRoutines(this, methodName); }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localEulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        // No world space here: the local values stay as they are either way.
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == _parent) return;
            GameObject go = gameObject;
            bool inScene = go.Root.scene;
            if (_parent != null) _parent.children.Remove(this);
            else PlayerLoop.roots.Remove(go);
            _parent = p;
            if (p != null) p.children.Add(this);
            else { go.scene = inScene; if (inScene) PlayerLoop.roots.Add(go); }
            PlayerLoop.Refresh(go);
        }

        internal void Attach(Transform p) { _parent = p; p.children.Add(this); }

        internal void Detach()
        {
            if (_parent != null) _parent.children.Remove(this);
            else PlayerLoop.roots.Remove(gameObject);
            _parent = null;
        }

        // "a/b" by child names, inactive children included.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    // Instantiate's copying: engine components with all their fields (new UnityEvents), behaviours with their
    // public fields; references into the copied tree point at the copies.
    static class Cloner
    {
        internal static GameObject Tree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, false) { active = src.active };
            map[src] = g;
            map[src.transform] = g.transform;
            var s = (RectTransform)src.transform;
            var t = (RectTransform)g.transform;
            t.localPosition = s.localPosition; t.localScale = s.localScale; t.rotation = s.rotation; t.sizeDelta = s.sizeDelta;
            if (parent != null) t.Attach(parent);
            foreach (Component c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = g;
                g.comps.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children) Tree(child.gameObject, t, map);
            return g;
        }

        internal static void Fields(Dictionary<Object, Object> map)
        {
            foreach (var kv in new List<KeyValuePair<Object, Object>>(map))
            {
                if (!(kv.Key is Component) || kv.Key is Transform) continue;
                bool mono = kv.Key is MonoBehaviour;
                if (kv.Key is Behaviour) ((Behaviour)kv.Value).enabled = ((Behaviour)kv.Key).enabled;
                for (Type t = kv.Key.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    // A behaviour's fields are copied here only when public, with no regard to
                    // SerializeField or NonSerialized, unlike Unity, which copies private fields
                    // marked SerializeField and skips public ones marked NonSerialized.
                    var flags = BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public | (mono ? 0 : BindingFlags.NonPublic);
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        if (f.IsInitOnly) continue;
                        object v = f.GetValue(kv.Key);
                        // The copy gets a new, empty event of the same type, so no listeners carry
                        // over, unlike Unity, whose Instantiate copies an event's persistent
                        // listeners.
                        if (v is Events.UnityEvent) v = Activator.CreateInstance(v.GetType());
                        else if (!Copy(ref v, map)) continue;
                        f.SetValue(kv.Value, v);
                    }
                }
            }
        }

        // Values, strings, Unity objects (mapped) and arrays of them; other references keep the copy's own.
        static bool Copy(ref object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return true;
            var o = v as Object;
            if (o != null) { Object m; if (map.TryGetValue(o, out m)) v = m; return true; }
            var a = v as Array;
            if (a != null && a.Rank == 1)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = a.GetValue(i); if (!Copy(ref e, map)) return false; n.SetValue(e, i); }
                v = n;
                return true;
            }
            // Lists and instances of plain serializable classes are not copied in this stub, while
            // Unity's Instantiate copies both when they sit in serialized fields.
            return false;
        }
    }
}
