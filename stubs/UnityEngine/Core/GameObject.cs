// Stand-in for Unity's engine API (UnityEngine): GameObject, Component, Behaviour, MonoBehaviour (coroutines),
// ScriptableObject. Messages (Awake, OnEnable, Start, Update, ...) are sent by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true, _prefab, _keep, _dying;
        [NonSerialized] internal int _layer;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            t._go = this;
            _components.Add(t);
            Engine._objects.Add(this);
        }

        public Transform transform => (Transform)_components[0];
        /// <summary>
        /// Any int is stored here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get => _layer; set => _layer = value; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _dying) return false;
                Transform p = transform._parent;
                return p == null ? !_prefab : p._go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) UseRectTransform();
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            _components.Add(c);
            c.EngineRefresh();
            return c;
        }

        // Unity replaces the Transform when a RectTransform is added.
        void UseRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { _go = this, _lp = old._lp, _lr = old._lr, _ls = old._ls, _parent = old._parent, _children = old._children };
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var ch in rt._children) ch._parent = rt;
            _components[0] = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }
        void Collect<T>(List<T> l, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy) l.AddRange(_components.OfType<T>());
            foreach (var ch in transform._children) ch._go.Collect(l, includeInactive);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._parent)
                if (t._go.activeInHierarchy)
                    foreach (var c in t._go._components) if (c is T r) return r;
            return default;
        }

        // Invokes message `name` on every active and enabled MonoBehaviour; a method without parameters gets no argument.
        internal void SendEngineMessage(string name, object arg)
        {
            foreach (var c in _components.ToArray())
                if (c is MonoBehaviour && c._enabledSent && !c._destroyed) Engine.SendArg(c, name, arg);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        [NonSerialized] internal bool _awoken, _enabledSent, _started, _dying;
        // Behaviours and stand-in components with their own `enabled` answer it; the rest count as enabled.
        internal virtual bool EnabledSelf => true;

        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public override string name { get => _go?.name; set => _go.name = value; }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();

        // Sends Awake (once, when first active) and OnEnable/OnDisable when activeInHierarchy && enabled changes.
        // Stand-in components with their own `enabled` call it after changing it.
        internal void EngineRefresh()
        {
            if (_destroyed || _go == null || Engine._loading) return;
            if (!_awoken && _go.activeInHierarchy)
            {
                _awoken = true;
                Engine.Awoken(this);
                Engine.Send(this, "Awake");
                if (_destroyed) return;
            }
            bool want = _awoken && !_dying && _go.activeInHierarchy && EnabledSelf;
            if (!_awoken || want == _enabledSent) return;
            _enabledSent = want;
            Engine.Send(this, want ? "OnEnable" : "OnDisable");
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal override bool EnabledSelf => _enabled;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; EngineRefresh(); }
        }
        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Coroutine> _routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        /// <summary>
        /// This overload finds only parameterless methods, and the stub has no overload that passes
        /// an argument, which Unity's StartCoroutine(string, object) does.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = null;
            for (Type t = GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine._owner == this) routine.Stop(); }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in _routines.ToArray()) if (c._method == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in _routines.ToArray()) c.Stop();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }
}
