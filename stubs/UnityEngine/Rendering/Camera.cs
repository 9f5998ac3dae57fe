// Stand-in for Unity's engine API (UnityEngine): Camera, only for Camera.main (nothing is drawn).
// Stand-in only: `Camera.main = cam` names the main camera (Unity's "MainCamera" tag); while none is set, or the set one is
// destroyed, disabled or inactive, Camera.main is the first enabled Camera (in enabling order), or null.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> _enabled = new List<Camera>();
        static Camera _main;

        public static Camera main
        {
            get => _main != null && _main.isActiveAndEnabled ? _main : _enabled.Find(c => c != null);
            set => _main = value;
        }

        void OnEnable() => _enabled.Add(this);
        void OnDisable() => _enabled.Remove(this);
    }
}
