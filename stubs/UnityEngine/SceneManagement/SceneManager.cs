// Stand-in for Unity's engine API (UnityEngine.SceneManagement): SceneManager, Scene, LoadSceneMode.
// Stand-in-only API: SceneManager.RegisterScene(name, build). A load requested by LoadScene happens at the
// end of the current Engine.Step: every object not marked DontDestroyOnLoad (and not a prefab asset) is destroyed, the
// builder runs (Awake/OnEnable of what it makes are held back until it returns, as when Unity loads a scene file),
// then sceneLoaded is raised (handlers on destroyed objects are dropped).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static string _pending;
        static Scene _active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build) => _builders[name] = build;
        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName)
        {
            if (!_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            _pending = sceneName;
        }

        internal static void ProcessPending()
        {
            if (_pending == null) return;
            string name = _pending;
            _pending = null;
            _active = new Scene { name = name };
            Engine.Load(_builders[name]);
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            {
                if (h.Target is Object o && !o) { sceneLoaded -= h; continue; }
                try { h(_active, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset()
        {
            _pending = null;
            _active = default;
        }
    }
}
