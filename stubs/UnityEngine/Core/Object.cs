// Stand-in for Unity's engine API (UnityEngine): Object with fake null, Destroy, DontDestroyOnLoad and Instantiate.
//
// Prefab rule: a GameObject passed to Resources.Register (the path may be null) is a prefab asset. Its hierarchy is
// kept out of every scene: never activeInHierarchy (so no message runs on it), not destroyed by scene loads. Build a
// prefab inactive (SetActive(false) before AddComponent) so that Awake/OnEnable never run on it. Instantiate makes the
// clone of a prefab asset's root active (its children keep their activeSelf), as Unity does with prefab assets; any
// other original clones with its activeSelf as it is.
//
// Cloning: for types of this assembly (the stand-ins) every instance field except [NonSerialized] ones; for other types
// the fields Unity serializes (public or [SerializeField], not readonly, of a serializable type). References to
// Objects inside the cloned hierarchy are remapped to the clone; arrays, Lists and [Serializable] classes are copied;
// other Objects (assets) stay shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int _lastId;
        [NonSerialized] internal readonly int _id = ++_lastId;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] string _name = "";

        /// <summary>
        /// Reading or setting name on a destroyed Object still works in this stub, while Unity
        /// throws a MissingReferenceException.
        /// </summary>
        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        static bool Alive(Object o) => (object)o != null && !o._destroyed;
        public static bool operator ==(Object a, Object b) =>
            (object)a == null || (object)b == null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj, float t = 0) => Engine.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, position, rotation);

        static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Engine.Send(copy, "Awake"); Engine.Send(copy, "OnEnable"); }
                return copy;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = CloneTree(src, map);
            foreach (var kv in map.ToArray()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            root.name = src.name + "(Clone)";
            root._activeSelf = src._prefab || src._activeSelf;
            Transform t = root.transform;
            if (parent != null) { t._parent = parent; parent._children.Add(t); }
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            Engine.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { _layer = src._layer, _activeSelf = src._activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var n = (Component)New(c.GetType());
                n._go = go;
                go._components.Add(n);
                map[c] = n;
            }
            foreach (var ch in src.transform._children)
            {
                Transform ct = CloneTree(ch.gameObject, map).transform;
                ct._parent = go.transform;
                go.transform._children.Add(ct);
            }
            return go;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out var r)) return r;
            var l = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (t.Assembly == typeof(Object).Assembly
                        || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        l.Add(f);
                }
            return _fields[type] = l.ToArray();
        }

        /// <summary>
        /// Every value type passes this check, so in this stub a custom struct without
        /// [Serializable] is copied into the clone. Unity does not serialize such a struct field,
        /// so it stays at its default.
        /// </summary>
        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray ? t.GetArrayRank() == 1 && Serializable(t.GetElementType())
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Serializable(t.GetGenericArguments()[0])
                : UserClass(t));

        static bool UserClass(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.Namespace ?? "").StartsWith("System");

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            // Past nesting depth 8 this stub hands back the original instance, so the clone and
            // the original share it. Unity's clone never shares a serialized class instance with
            // the original.
            if (t.IsValueType || depth > 8) return v;
            if (v is Array a)
            {
                if (a.Rank > 1) return a.Clone();
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(CopyValue(e, map, depth + 1));
                return l;
            }
            if (!UserClass(t)) return v;
            object c = New(t);
            // This stub copies the entries of a [Serializable] dictionary class (keys shared,
            // values copied). Unity does not serialize dictionary contents, so a Unity clone would
            // not carry them.
            if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)c)[e.Key] = CopyValue(e.Value, map, depth + 1);
            CopyFields(v, c, map, depth + 1);
            return c;
        }
    }
}
