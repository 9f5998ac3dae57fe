using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The input file: one command a line, "SECONDS COMMAND [ARGS]" at unscaled game seconds.
    /// Blank lines and lines starting with # are skipped.
    /// </summary>
    public class InputScript
    {
        readonly List<(float time, string[] words)> _commands = new List<(float, string[])>();
        int _next;
        GameObject _steer, _pointed;

        public bool Quit { get; private set; }

        public InputScript(string path)
        {
            if (path == null) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                if (words.Length < 2 || !float.TryParse(words[0], out var time)) Debug.LogWarning("input: bad line: " + line);
                else _commands.Add((time, words.Skip(1).ToArray()));
            }
            _commands = _commands.OrderBy(c => c.time).ToList();
        }

        /// <summary>At the end of the frame that ends at unscaled time now: the due commands and the controller state for the next frame.</summary>
        public void Apply(float now)
        {
            GvrController.ClickButtonUp = GvrController.ClickButtonDown;
            GvrController.ClickButtonDown = false;
            GvrController.AppButtonDown = false;
            while (_next < _commands.Count && _commands[_next].time <= now + 1e-4f) Run(_commands[_next++].words);
            if (_steer != null) Steer();
        }

        public void Run(params string[] w)
        {
            string arg = w.Length > 1 ? string.Join(" ", w.Skip(1)) : null;
            switch (w[0])
            {
                case "touch" when w.Length == 3 && float.TryParse(w[1], out var x) && float.TryParse(w[2], out var y):
                    _steer = null;
                    GvrController.TouchPos = new Vector2(x, y);
                    GvrController.IsTouching = true;
                    break;
                case "release":
                    _steer = null;
                    GvrController.TouchPos = new Vector2(0.5f, 0.5f);
                    GvrController.IsTouching = false;
                    break;
                case "click": GvrController.ClickButtonDown = true; break;
                case "app": GvrController.AppButtonDown = true; break;
                case "disconnect": GvrController.State = GvrConnectionState.Disconnected; break;
                case "connect": GvrController.State = GvrConnectionState.Connected; break;
                case "key" when arg == "Jump": Input.SetButtonDown("Jump"); break;
                case "key" when Enum.TryParse<KeyCode>(arg, out var key) && key != KeyCode.None:
                    if (key == KeyCode.Mouse0) Input.SetMouseButtonDown(0);
                    else Input.SetKeyDown(key);
                    break;
                case "volume" when int.TryParse(arg, out var volume): AndroidDevice.MusicVolume = volume; break;
                case "quit": Quit = true; break;
                case "ui": Click(Find(arg), arg); break;
                case "point": Point(Find(arg)); break;
                case "look": Look(Find(arg)); break;
                case "steer":
                    _steer = Find(arg);
                    if (_steer != null) GvrController.IsTouching = true;
                    else Run("release");
                    break;
                default: Debug.LogWarning("input: unknown command: " + string.Join(" ", w)); break;
            }
        }

        /// <summary>The first active object of that name; a warning if there is none.</summary>
        public static GameObject Find(string name)
        {
            var go = Screen.Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            if (go == null) Debug.LogWarning("input: no active object named " + name);
            return go;
        }

        static PointerEventData Pointer(GameObject go)
        {
            var up = go.transform.position.sqrMagnitude > 0 ? go.transform.position.normalized : Vector3.up;
            return new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = go.transform.position, worldNormal = up } };
        }

        /// <summary>A tap of the pointer on the object, if it, its Selectable and its CanvasGroups are interactable.</summary>
        static void Click(GameObject go, string name)
        {
            if (go == null) return;
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null ? !selectable.IsInteractable() : !CanvasGroup.AllowsInteraction(go))
            {
                Debug.LogWarning("input: " + name + " is not interactable");
                return;
            }
            var data = Pointer(go);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        void Point(GameObject go)
        {
            if (go == null) return;
            if (_pointed != null && _pointed != go) ExecuteEvents.Execute(_pointed, Pointer(_pointed), ExecuteEvents.pointerExitHandler);
            _pointed = go;
            ExecuteEvents.Execute(go, Pointer(go), ExecuteEvents.pointerEnterHandler);
        }

        /// <summary>The head (the main camera) turns to the object; it keeps that turn relative to its parent.</summary>
        static void Look(GameObject go)
        {
            var cam = Camera.main;
            if (go == null || cam == null) return;
            var t = cam.transform;
            var to = go.transform.position - t.position;
            if (to.sqrMagnitude > 0) t.rotation = Quaternion.LookRotation(to, t.up);
        }

        /// <summary>
        /// Touchpad toward the steer target in the player's frame, read back as PhysicsPlayer.FixedUpdate
        /// reads it (local x from -pad y, local z from -pad x); full speed at 0.7 of the pad radius, slower
        /// within 3 units.
        /// </summary>
        void Steer()
        {
            var player = PhysicsPlayer.Instance;
            if (player == null) return;
            var d = player.transform.InverseTransformDirection(_steer.transform.position - player.transform.position);
            var pad = new Vector2(-d.z, -d.x);
            float distance = pad.magnitude;
            pad = distance < 0.01f ? Vector2.zero : pad / distance * 0.7f * Mathf.Clamp01(distance / 3);
            GvrController.TouchPos = new Vector2(0.5f, 0.5f) + pad / 2;
            GvrController.IsTouching = true;
        }
    }
}
