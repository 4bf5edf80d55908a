// Stand-in for the Unity engine (UnityEngine): Resources.Load, the layout form of scenes and prefabs, TextAsset, Sprite, Texture, Texture2D, SpriteRenderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }
        public byte[] bytes { get { return (byte[])_bytes.Clone(); } }
        public string text { get { return new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF'); } }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // A blank picture of the texture's size as a real JPEG.
        public byte[] EncodeToJPG()
        {
            using (var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height)))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        internal static string Root { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        // null when missing, as in Unity. Paths are matched without regard to case (Unity's are).
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        internal static Object Load(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1), file;
            if (type == typeof(GameObject))
            {
                GameObject go;
                if (cache.TryGetValue(path, out go)) return go;
                file = Locate(path, ".prefab");
                if (file == null) return null;
                List<GameObject> rootsRead = Layout.Read(file, new List<GameObject>());
                return cache[path] = rootsRead.Count > 0 ? rootsRead[0] : null;
            }
            if (type == typeof(TextAsset))
                return (file = Locate(path, ".txt", ".csv", ".json", ".bytes")) == null ? null : new TextAsset(name, File.ReadAllBytes(file));
            // The clip's file is only checked for, never read, and every clip gets a fixed length
            // of 1 second, while Unity decodes the audio and reports its real length.
            if (type == typeof(AudioClip))
                return Locate(path, ".wav", ".mp3", ".ogg") == null ? null : new AudioClip(name, 1f);
            if (type == typeof(Sprite))
                return Locate(path, ".png", ".jpg") == null ? null : new Sprite(name);
            // Every other type, such as Texture2D or Material, gives null in this stub, while
            // Unity loads those from Resources as well.
            return null;
        }

        static string Locate(string path, params string[] exts)
        {
            string dir = Path.Combine(Root, "Resources"), file = null;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; i++) dir = Match(dir, parts[i], true);
            foreach (string ext in exts) if (file == null && dir != null) file = Match(dir, parts[parts.Length - 1] + ext, false);
            return file;
        }

        // The exact name first, else one that differs only in case.
        static string Match(string dir, string name, bool isDir)
        {
            if (!Directory.Exists(dir)) return null;
            string hit = null;
            foreach (string p in isDir ? Directory.GetDirectories(dir) : Directory.GetFiles(dir))
            {
                string n = Path.GetFileName(p);
                if (n == name) return p;
                if (hit == null && string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) hit = p;
            }
            return hit;
        }
    }

    // The layout form: `[!]Path/From/Root Component Field=value ...  # comment`, one GameObject a line.
    static class Layout
    {
        static Dictionary<string, Type> types;
        static int typesFrom = -1;

        // Builds the objects as templates (no messages); `order` gets them in layout order. Returns the roots.
        internal static List<GameObject> Read(string file, List<GameObject> order)
        {
            var byPath = new Dictionary<string, GameObject>();
            var roots = new List<GameObject>();
            var late = new List<Action>();
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            for (int n = 0; n < lines.Length; n++)
            {
                string where = Path.GetFileName(file) + ":" + (n + 1) + ": ";
                List<string> toks = Tokens(lines[n]);
                if (toks.Count == 0) continue;
                string path = toks[0].TrimStart('!');
                GameObject go = Make(path, byPath, roots, order);
                go.active = !toks[0].StartsWith("!");
                Component cur = null;
                for (int i = 1; i < toks.Count; i++)
                {
                    int eq = toks[i].IndexOf('=');
                    if (eq <= 0)
                    {
                        Type t = FindType(toks[i]);
                        if (t == null) throw new FormatException(where + "unknown component " + toks[i]);
                        cur = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
                    }
                    else if (cur == null) throw new FormatException(where + "field before any component: " + toks[i]);
                    else Set(cur, toks[i].Substring(0, eq), toks[i].Substring(eq + 1), byPath, late, where);
                }
            }
            foreach (Action a in late) a();
            return roots;
        }

        static GameObject Make(string path, Dictionary<string, GameObject> byPath, List<GameObject> roots, List<GameObject> order)
        {
            int slash = path.LastIndexOf('/');
            var go = new GameObject(path.Substring(slash + 1), false);
            if (slash < 0) roots.Add(go);
            else
            {
                GameObject parent;
                string pp = path.Substring(0, slash);
                if (!byPath.TryGetValue(pp, out parent)) parent = Make(pp, byPath, roots, order);
                go.transform.Attach(parent.transform);
            }
            byPath[path] = go;
            order.Add(go);
            return go;
        }

        // Split on spaces; double quotes group (backslash escapes inside them); '#' at a token's start ends the line.
        static List<string> Tokens(string line)
        {
            var toks = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '\\' && i + 1 < line.Length) sb.Append(line[++i]);
                    else if (ch == '"') quoted = false;
                    else sb.Append(ch);
                }
                else if (ch == '"') quoted = any = true;
                else if (char.IsWhiteSpace(ch)) { if (any) toks.Add(sb.ToString()); sb.Clear(); any = false; }
                else if (ch == '#' && !any) break;
                else { sb.Append(ch); any = true; }
            }
            if (any) toks.Add(sb.ToString());
            return toks;
        }

        // Component subclasses by simple (or full) name across the loaded assemblies; on a miss the
        // assemblies beside the program are loaded too.
        static Type FindType(string name)
        {
            Type t;
            if (types == null || typesFrom != AppDomain.CurrentDomain.GetAssemblies().Length) Scan();
            if (types.TryGetValue(name, out t)) return t;
            foreach (string dll in Directory.GetFiles(Resources.Root, "*.dll")) try { Assembly.LoadFrom(dll); } catch { }
            Scan();
            return types.TryGetValue(name, out t) ? t : null;
        }

        static void Scan()
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            types = new Dictionary<string, Type>();
            typesFrom = asms.Length;
            foreach (Assembly a in asms)
            {
                Type[] all;
                try { all = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types; }
                catch { continue; }
                foreach (Type x in all)
                    if (x != null && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition)
                    {
                        if (!types.ContainsKey(x.Name)) types[x.Name] = x;
                        types[x.FullName] = x;
                    }
            }
        }

        static bool IsRef(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

        static void Set(Component c, string name, string value, Dictionary<string, GameObject> byPath, List<Action> late, string where)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            FieldInfo f = null;
            PropertyInfo p = null;
            for (Type t = c.GetType(); t != null && f == null && p == null; t = t.BaseType)
            {
                f = t.GetField(name, all);
                if (f == null) { p = t.GetProperty(name, all); if (p != null && !p.CanWrite) p = null; }
            }
            if (f == null && p == null) throw new FormatException(where + c.GetType().Name + " has no field " + name);
            Type ft = f != null ? f.FieldType : p.PropertyType;
            Action<object> assign = v => { if (f != null) f.SetValue(c, v); else p.SetValue(c, v, null); };
            Type et = ft.IsArray ? ft.GetElementType() : ft;
            if (!IsRef(et)) { assign(Convert(value, ft, where)); return; }
            late.Add(() =>
            {
                if (!ft.IsArray) { assign(Resolve(value, ft, byPath, where)); return; }
                string[] parts = value.Length == 0 ? new string[0] : value.Split(',');
                Array a = Array.CreateInstance(et, parts.Length);
                for (int i = 0; i < parts.Length; i++) a.SetValue(Resolve(parts[i].Trim(), et, byPath, where), i);
                assign(a);
            });
        }

        static object Resolve(string path, Type t, Dictionary<string, GameObject> byPath, string where)
        {
            GameObject go;
            if (!byPath.TryGetValue(path, out go)) throw new FormatException(where + "no object at " + path);
            if (t == typeof(GameObject)) return go;
            Component c = go.GetComponent(t);
            if (c == null) throw new FormatException(where + path + " has no " + t.Name);
            return c;
        }

        static object Convert(string s, Type t, string where)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (typeof(Object).IsAssignableFrom(t))
            {
                Object o = Resources.Load(s, t);
                if (o == null) Debug.Log(where + "no resource " + t.Name + " at " + s);
                return o;
            }
            if (t.IsArray)
            {
                string[] parts = s.Length == 0 ? new string[0] : s.Split(',');
                Array a = Array.CreateInstance(t.GetElementType(), parts.Length);
                for (int i = 0; i < parts.Length; i++) a.SetValue(Convert(parts[i].Trim(), t.GetElementType(), where), i);
                return a;
            }
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
