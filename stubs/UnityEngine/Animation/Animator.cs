// Stand-in for Unity's engine API (UnityEngine): Animator as parameters plus animation events (no poses are animated).
// Stand-in only, for the host in place of an AnimatorController:
//   public class AnimatorClip { public float Length; public List<(float time, string method, object arg)> Events; }
//   Animator.EntryClip                          played from its start at the first Update after each enabling, unless a
//                                               trigger's clip was started before
//   Animator.TriggerClips[triggerName] = clip   SetTrigger(triggerName) starts that clip from 0 (other triggers are just stored)
// The running clip advances in Update by Time.deltaTime * speed. When its time passes an event's time, the event's method is
// called on the MonoBehaviours of the Animator's GameObject (with arg if the method takes one), as Unity's animation events
// are. At its end a clip fires the events left and stops.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorClip
    {
        public float Length;
        public List<(float time, string method, object arg)> Events = new List<(float time, string method, object arg)>();
    }

    public class Animator : Behaviour
    {
        public AnimatorClip EntryClip;
        public Dictionary<string, AnimatorClip> TriggerClips = new Dictionary<string, AnimatorClip>();
        public float speed = 1;
        public bool applyRootMotion;
        [NonSerialized] Dictionary<string, float> _params;
        [NonSerialized] AnimatorClip _clip;
        [NonSerialized] float _time;
        [NonSerialized] bool _entered;

        Dictionary<string, float> Params => _params ?? (_params = new Dictionary<string, float>());
        float Param(string name) => Params.TryGetValue(name, out var v) ? v : 0;

        public void SetTrigger(string name)
        {
            if (TriggerClips != null && TriggerClips.TryGetValue(name, out var clip)) { _clip = clip; _time = 0; }
            else Params[name] = 1;
        }
        public void SetBool(string name, bool value) => Params[name] = value ? 1 : 0;
        public bool GetBool(string name) => Param(name) != 0;
        public void SetFloat(string name, float value) => Params[name] = value;
        public void SetInteger(string name, int value) => Params[name] = value;

        void OnEnable() => _entered = false;
        void OnDisable() => _clip = null;

        void Update()
        {
            if (!_entered && _clip == null) { _clip = EntryClip; _time = 0; }
            _entered = true;
            var clip = _clip;
            if (clip == null) return;
            float from = _time;
            _time += Time.deltaTime * speed;
            bool end = _time >= clip.Length;
            for (int n = 0; n < clip.Events.Count; n++)
            {
                var e = clip.Events[n];
                if (e.time < from || e.time >= _time && !(end && e.time <= clip.Length)) continue;
                gameObject.SendEngineMessage(e.method, e.arg);
                if (_clip != clip) return;
            }
            if (end) _clip = null;
        }
    }
}
