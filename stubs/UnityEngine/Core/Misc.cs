// Stand-in for Unity's engine API (UnityEngine): Debug (stdout lines "[log] msg", "[warning] msg", "[error] msg",
// "[exception] Type: message"), Application, Resources (a registry the host fills), PlayerPrefs (in memory, file named by
// the host), Input (set by the host for one frame), KeyCode, TextAsset, Gizmos (no-op), attributes.
// Stand-in-only API: Resources.Register(path, asset) (see the prefab rule in Object.cs),
// PlayerPrefs.Open(path) (loads the file if it exists; Save() writes it; null = memory only),
// Input.SetButtonDown(name), Input.SetKeyDown(key), Input.SetMouseButtonDown(button): true during the next Engine.Step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string kind, object message) =>
            Console.WriteLine("[" + kind + "] " + (message?.ToString() ?? "Null").Replace("\r", "").Replace('\n', ' '));
        /// <summary>
        /// Every Debug method here ignores the context argument, while Unity's editor console uses
        /// it to highlight the object.
        /// </summary>
        public static void Log(object message, Object context = null) => Write("log", message);
        public static void LogWarning(object message, Object context = null) => Write("warning", message);
        public static void LogError(object message, Object context = null) => Write("error", message);
        /// <summary>
        /// This writes only the exception type and message, without the stack trace that Unity
        /// logs.
        /// </summary>
        public static void LogException(Exception exception, Object context = null) =>
            Write("exception", exception.GetType().Name + ": " + exception.Message);
        public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 0, bool depthTest = true) { }
    }

    public static class Application
    {
        /// <summary>
        /// This is always true here, while Unity returns false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string path, Object asset)
        {
            if (path != null) _assets[path] = asset;
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go == null || go._prefab) return;
            go._prefab = true;
            Engine.Refresh(go);
        }

        static Object As(Object a, Type t) => t.IsInstanceOfType(a) ? a
            : a is Component c ? As(c.gameObject, t) : a is GameObject g && typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : null;
        public static T Load<T>(string path) where T : Object => _assets.TryGetValue(path, out var a) ? (T)As(a, typeof(T)) : null;
        public static T[] LoadAll<T>(string path) where T : Object => _assets
            .Where(kv => path == "" || kv.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => As(kv.Value, typeof(T)) as T).Where(x => x != null).ToArray();
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _prefs = new Dictionary<string, object>();
        static string _path;

        // One line a key: type (i, f, s), key and value, tab-separated and escaped.
        public static void Open(string path)
        {
            _path = path;
            _prefs.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string v = Regex.Unescape(p[2]);
                _prefs[Regex.Unescape(p[1])] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                    : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }
        public static void Save()
        {
            // Without a path from Open, Save writes nothing and the prefs stay in memory only,
            // while Unity persists them.
            if (_path == null) return;
            File.WriteAllLines(_path, _prefs.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t"
                + Regex.Escape(kv.Key) + "\t" + Regex.Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }

        public static int GetInt(string key, int defaultValue = 0) => _prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => _prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => _prefs[key] = value;
        public static void SetFloat(string key, float value) => _prefs[key] = value;
        public static void SetString(string key, string value) => _prefs[key] = value ?? "";
        public static bool HasKey(string key) => _prefs.ContainsKey(key);
    }

    /// <summary>
    /// There are only five keys here, with the same numbers as in Unity's full KeyCode.
    /// </summary>
    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public static class Input
    {
        static HashSet<string> _now = new HashSet<string>(), _next = new HashSet<string>();
        internal static void NextFrame()
        {
            (_now, _next) = (_next, _now);
            _next.Clear();
        }
        /// <summary>
        /// An unknown button name gives false here, while Unity throws an ArgumentException for a
        /// button not set up in the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => _now.Contains("button " + buttonName);
        public static bool GetKeyDown(KeyCode key) => _now.Contains("key " + key);
        public static bool GetMouseButtonDown(int button) => _now.Contains("mouse " + button);
        public static void SetButtonDown(string buttonName) => _next.Add("button " + buttonName);
        public static void SetKeyDown(KeyCode key) => _next.Add("key " + key);
        public static void SetMouseButtonDown(int button) => _next.Add("mouse " + button);
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset(string text) { _text = text; }
        public string text => _text;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    public abstract class PropertyAttribute : Attribute { }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() : this(8) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// This takes only one type, while Unity's RequireComponent also accepts two or three.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
