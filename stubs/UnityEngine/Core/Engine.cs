// Stand-in for Unity's engine API (UnityEngine): the player loop (Engine, stand-in only), Time, coroutines and yields.
// Engine.Step(unscaledDt): input for this frame; time; Start for new components; fixed steps of Time.fixedDeltaTime
// (FixedUpdate, then Physics.Simulate); Start; Update; coroutines; LateUpdate; pending destroys; a pending scene load.
// Engine.Reset(): destroys every scene object, then the DontDestroyOnLoad ones (not prefab assets), stops all coroutines,
// forgets pending destroys and loads, resets Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Component> _loop = new List<Component>();
        static readonly List<Coroutine> _routines = new List<Coroutine>();
        static readonly List<(Object o, double t)> _destroy = new List<(Object, double)>();
        internal static bool _loading;
        static bool _dirty;

        public static void Step(float unscaledDt)
        {
            Input.NextFrame();
            Time.frameCount++;
            Time._udt = unscaledDt;
            Time._utime += unscaledDt;
            // The delta time cap here is fixed at 1/3 second, while Unity reads it from
            // Time.maximumDeltaTime, which also defaults to 1/3 second.
            Time._dt = Math.Min(unscaledDt, 1f / 3f) * Time.timeScale;
            Time._time += Time._dt;
            RunStarts();
            int n = 0;
            for (; Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6 && n < 20; n++)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixed = true;
                try
                {
                    Run("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { Time._inFixed = false; }
            }
            if (n == 20) Time._fixedTime = Time._time;
            RunStarts();
            Run("Update");
            RunCoroutines();
            Run("LateUpdate");
            ProcessDestroys();
            SceneManager.ProcessPending();
            ProcessDestroys();
        }

        public static void Reset()
        {
            DestroyRoots(true);
            _destroy.Clear();
            foreach (var c in _routines) c._done = true;
            _routines.Clear();
            Compact();
            SceneManager.Reset();
            Input.NextFrame();
            Input.NextFrame();
            Time._time = Time._fixedTime = Time._utime = Time._levelLoad = 0;
            Time._dt = Time._udt = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
        }

        // Messages, found by reflection on the most-derived type, private ones and base-class ones too.
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Msg(Type type, string name, int args)
        {
            if (_methods.TryGetValue((type, name, args), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return _methods[(type, name, args)] = m;
        }

        internal static void Send(object target, string name) => Invoke(target, Msg(target.GetType(), name, 0), null);
        internal static void SendArg(object target, string name, object arg)
        {
            MethodInfo m = Msg(target.GetType(), name, 1);
            if (m != null) Invoke(target, m, new[] { arg });
            else Invoke(target, Msg(target.GetType(), name, 0), null);
        }

        static void Invoke(object target, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(target, args) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Awoken(Component c)
        {
            Type t = c.GetType();
            if (Msg(t, "Start", 0) != null || Msg(t, "Update", 0) != null || Msg(t, "FixedUpdate", 0) != null || Msg(t, "LateUpdate", 0) != null)
                _loop.Add(c);
        }

        // Brings the hierarchy's components up to date with activeInHierarchy; an inactive GameObject loses its coroutines.
        internal static void Refresh(GameObject go, bool deep = true)
        {
            if (_loading || go._destroyed) return;
            foreach (var c in go._components.ToArray()) c.EngineRefresh();
            if (!go.activeInHierarchy)
                foreach (var c in go._components) (c as MonoBehaviour)?.StopAllCoroutines();
            if (deep) foreach (var t in go.transform._children.ToArray()) Refresh(t._go);
        }

        static void RunStarts()
        {
            for (int i = 0; i < _loop.Count; i++)
            {
                Component c = _loop[i];
                if (c._started || !c._enabledSent || c._destroyed) continue;
                c._started = true;
                Send(c, "Start");
            }
        }

        static void Run(string msg)
        {
            for (int i = 0, n = _loop.Count; i < n; i++)
            {
                Component c = _loop[i];
                if (c._started && c._enabledSent && !c._destroyed) Send(c, msg);
            }
        }

        // Destroy

        internal static void QueueDestroy(Object o, float t)
        {
            if (o) _destroy.Add((o, Time._time + t));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = _destroy.Where(d => d.t <= Time._time).Select(d => d.o).ToList();
                if (due.Count == 0) break;
                _destroy.RemoveAll(d => d.t <= Time._time);
                foreach (var o in due) DestroyNow(o);
            }
            Compact();
        }

        static void Compact()
        {
            if (!_dirty) return;
            _dirty = false;
            _objects.RemoveAll(g => g._destroyed);
            _loop.RemoveAll(c => c._destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            _dirty = true;
            switch (o)
            {
                case GameObject go:
                    go._dying = true;
                    Refresh(go);
                    Kill(go);
                    go.transform._parent?._children.Remove(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c._dying = true;
                    c.EngineRefresh();
                    if (c._awoken) Send(c, "OnDestroy");
                    c._go._components.Remove(c);
                    c._destroyed = true;
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    break;
                default:
                    Send(o, "OnDisable");
                    Send(o, "OnDestroy");
                    o._destroyed = true;
                    break;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go._components.ToArray()) if (c._awoken) Send(c, "OnDestroy");
            foreach (var c in go._components)
            {
                c._destroyed = true;
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            go._destroyed = true;
            foreach (var t in go.transform._children.ToArray()) Kill(t._go);
        }

        // Destroys every live root object but prefab assets, and with all also the DontDestroyOnLoad ones.
        // the scene's objects first, then (all) the persistent ones, as quitting does
        static void DestroyRoots(bool all)
        {
            foreach (var go in _objects.OrderBy(g => g._keep).ToArray())
                if (!go._destroyed && !go._prefab && (all || !go._keep) && go.transform._parent == null) DestroyNow(go);
        }

        // Scene load: destroys the scene's objects, runs the builder with Awake/OnEnable held back, then sends them.
        internal static void Load(Action build)
        {
            DestroyRoots(false);
            Compact();
            Time._levelLoad = Time._time;
            int first = _objects.Count;
            _loading = true;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { _loading = false; }
            for (int i = first; i < _objects.Count; i++) Refresh(_objects[i], false);
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (!owner._go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _method = method };
            c._stack.Push(routine);
            owner._routines.Add(c);
            _routines.Add(c);
            Resume(c);
            return c;
        }

        static void RunCoroutines()
        {
            for (int i = 0; i < _routines.Count; i++)
            {
                Coroutine c = _routines[i];
                if (!c._done && c._frame != Time.frameCount && Ready(c)) Resume(c);
            }
            _routines.RemoveAll(c => c._done);
        }

        static bool Ready(Coroutine c) => c._wait switch
        {
            WaitForSeconds _ => Time._time >= c._until,
            Coroutine o => o._done,
            _ => true
        };

        static void Resume(Coroutine c)
        {
            c._frame = Time.frameCount;
            while (!c._done)
            {
                IEnumerator e = c._stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.Stop(); return; }
                if (c._done) return;
                if (!more)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0) { c.Stop(); return; }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested) { c._stack.Push(nested); continue; }
                c._wait = y;
                if (y is WaitForSeconds w) c._until = Time._time + w._seconds;
                return;
            }
        }
    }

    public static class Time
    {
        internal static double _time, _fixedTime, _utime, _levelLoad;
        internal static float _dt, _udt;
        internal static bool _inFixed;
        static float _timeScale = 1;

        public static float time => (float)(_inFixed ? _fixedTime : _time);
        public static float deltaTime => _inFixed ? fixedDeltaTime : _dt;
        public static float unscaledTime => (float)_utime;
        public static float unscaledDeltaTime => _udt;
        /// <summary>
        /// This is the same value as unscaledTime, so it only moves once per Engine.Step, while
        /// Unity's realtimeSinceStartup reads the real clock and also advances during a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)_utime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeSinceLevelLoad => (float)(_time - _levelLoad);
        public static float timeScale { get => _timeScale; set => _timeScale = Math.Max(0, value); }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal string _method;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal double _until;
        internal int _frame;
        internal bool _done;

        internal void Stop()
        {
            _done = true;
            _owner._routines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    // Runs as a nested IEnumerator: waits while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double _until;
        public WaitForSecondsRealtime(float time) { _until = Time._utime + time; }
        public override bool keepWaiting => Time._utime < _until;
    }
}
