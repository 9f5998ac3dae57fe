// Stand-in for DOTween (DG.Tweening, Demigiant) with its DOTween43/46 shortcuts: tweens and sequences that really
// interpolate, ticked each frame by a hidden DontDestroyOnLoad runner (scaled time, unscaled after SetUpdate(true)).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

// Namespaces the game imports without using anything from them.
namespace DG.Tweening.Plugins { internal class NamespaceAnchor { } }
namespace DG.Tweening.Plugins.Core { internal class NamespaceAnchor { } }
namespace DG.Tweening.Plugins.Core.PathCore { internal class NamespaceAnchor { } }
namespace DG.Tweening.Plugins.Options { internal class NamespaceAnchor { } }

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The DOTween settings asset (THResources lists it); it holds nothing here.
    public class DOTweenSettings : ScriptableObject { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only these six ease types exist here, in this stub's own order, so their numeric values need
    /// not match DOTween's Ease enum, which has many more types, such as InSine and OutBounce.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutSine, InOutCubic, InElastic }
    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub leaves out.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float Duration, Elapsed;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease Ease = Ease.OutQuad;
        internal AnimationCurve Curve;
        internal bool Unscaled, Started, Killed;
        internal TweenCallback OnCompleteCb;
        internal UnityEngine.Object Target;

        internal virtual void Startup() { }
        internal abstract void Apply(int cycle, float pos, bool callbacks);

        // Moves to time t since the start (start values are taken on the first call); true once the end is reached.
        internal bool Goto(float t, bool callbacks)
        {
            if (!Started) { Started = true; Startup(); }
            bool end = Loops >= 0 && t >= Duration * Loops;
            int cycle = end ? Loops - 1 : Duration > 0 ? (int)(t / Duration) : 0;
            Apply(cycle, end ? Duration : Mathf.Clamp(t - cycle * Duration, 0, Duration), callbacks);
            return end;
        }

        // Jumps to the end (internal sequence callbacks only if asked), fires OnComplete and kills the tween.
        internal void Finish(bool callbacks)
        {
            if (Loops < 0) Loops = 1;
            Goto(Duration * Loops, callbacks);
            Killed = true;
            OnCompleteCb?.Invoke();
        }

        internal void Tick(float dt)
        {
            // As DOTween's safe mode: a tween whose target was destroyed, or whose setter throws, is killed.
            if (!ReferenceEquals(Target, null) && !Target) { Killed = true; return; }
            Elapsed += dt;
            try { if (Goto(Elapsed, true)) { Killed = true; OnCompleteCb?.Invoke(); } }
            catch (Exception e) { Killed = true; Debug.LogWarning("DOTween safe mode killed a tween: " + e.GetType().Name + ": " + e.Message); }
        }
    }

    public sealed class Tweener : Tween
    {
        internal Action Init;
        internal Action<float> Set;

        internal override void Startup() => Init();

        internal override void Apply(int cycle, float pos, bool callbacks)
        {
            if (LoopType == LoopType.Yoyo && cycle % 2 == 1) pos = Duration - pos;
            float f = Duration > 0 ? pos / Duration : 1;
            if (Curve != null) { var k = Curve.keys; Set(Curve.Evaluate(f * k[k.Length - 1].time)); }
            else Set(EaseAt(Ease, f));
        }

        static float EaseAt(Ease e, float t)
        {
            switch (e)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
                case Ease.InElastic:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    return (float)(-Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - 0.075) * 2 * Math.PI / 0.3));
                default: return t;
            }
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item { public float At; public Tween Tween; public TweenCallback Callback; public bool Done; }
        internal readonly List<Item> Items = new List<Item>();
        int _cycle = -1;

        internal Sequence() { }

        internal Sequence Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null) DOTweenRunner.Tweens.Remove(t); // the sequence drives it now
            Items.Add(new Item { At = at, Tween = t, Callback = cb });
            Duration = Math.Max(Duration, at + (t == null ? 0 : t.Duration * Math.Max(t.Loops, 1)));
            return this;
        }

        // Each item runs once per cycle, in the order added, as the timeline passes its position; a new loop cycle
        // first finishes the previous one.
        internal override void Apply(int cycle, float pos, bool callbacks)
        {
            if (cycle != _cycle)
            {
                if (_cycle >= 0) Run(Duration, callbacks);
                _cycle = cycle;
                foreach (var i in Items) i.Done = false;
            }
            Run(pos, callbacks);
        }

        void Run(float pos, bool callbacks)
        {
            for (int n = 0; n < Items.Count && !Killed; n++)
            {
                var i = Items[n];
                if (i.Done || i.At > pos) continue;
                if (i.Tween == null) { i.Done = true; if (callbacks) i.Callback(); }
                else if (i.Tween.Goto(pos - i.At, callbacks)) { i.Done = true; if (callbacks) i.Tween.OnCompleteCb?.Invoke(); }
            }
        }
    }

    // Ticks the running tweens from Update; lives on a hidden object that survives scene loads.
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        static DOTweenRunner _instance;
        internal static readonly List<Tween> Tweens = new List<Tween>();

        internal static T Add<T>(T t) where T : Tween
        {
            if (!_instance)
            {
                Tweens.Clear(); // tweens of a world whose runner is gone
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<DOTweenRunner>();
            }
            Tweens.Add(t);
            return t;
        }

        void Update()
        {
            float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
            foreach (var t in Tweens.ToArray())
                if (!t.Killed) t.Tick(t.Unscaled ? udt : dt);
            Tweens.RemoveAll(t => t.Killed);
        }
    }

    public static class DOTween
    {
        internal static Tweener Make<T>(DOGetter<T> get, DOSetter<T> set, Func<T, float, T> at, float duration, UnityEngine.Object target)
        {
            T start = default(T);
            return DOTweenRunner.Add(new Tweener { Duration = duration, Target = target, Init = () => start = get(), Set = f => set(at(start, f)) });
        }

        internal static Tweener Float(DOGetter<float> get, DOSetter<float> set, float end, float duration, UnityEngine.Object target)
            => Make(get, set, (s, f) => s + (end - s) * f, duration, target);

        internal static Tweener Vector(DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, UnityEngine.Object target)
            => Make(get, set, (s, f) => s + (end - s) * f, duration, target);

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Float(getter, setter, endValue, duration, null);

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Make(getter, setter, (s, f) => (int)Math.Round(s + (endValue - s) * (double)f), duration, null);

        // Tweens only the alpha; the other channels are read afresh each frame.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
            => Alpha(getter, setter, endValue, duration, null);

        internal static Tweener Alpha(DOGetter<Color> get, DOSetter<Color> set, float end, float duration, UnityEngine.Object target)
            => Make(get, set, (s, f) => { var c = get(); c.a = s.a + (end - s.a) * f; return c; }, duration, target);

        public static Sequence Sequence() => DOTweenRunner.Add(new Sequence());
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.Ease = ease; t.Curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.Curve = animCurve; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.Unscaled = isIndependentUpdate; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.Loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.LoopType = loopType; return t.SetLoops(loops); }
        // A second call replaces the first callback.
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.OnCompleteCb = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.Duration, t, null);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.Duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.Duration, null, callback);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Add(atPosition, t, null);
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s.Add(atPosition, null, callback);
    }

    // Null-safe, and safe on killed tweens.
    public static class TweenExtensions
    {
        // complete: jump to the end and fire OnComplete first (internal sequence callbacks are skipped, as in DOTween).
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.Killed) return;
            if (complete) t.Finish(false);
            t.Killed = true;
        }

        public static bool IsPlaying(this Tween t) => t != null && !t.Killed;

        // Back to the start values, no callbacks.
        public static void Rewind(this Tween t)
        {
            // DOTween's Rewind rewinds and also pauses the tween. Here the tween is not paused and
            // Elapsed is kept, so the next Tick moves it straight back to its elapsed time.
            if (t != null && !t.Killed) t.Goto(0, false);
        }

        // As DOTween: internal sequence callbacks fire only withCallbacks; OnComplete always fires.
        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (t != null && !t.Killed) t.Finish(withCallbacks);
        }

        // Tweens autoplay; Play only returns the tween.
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Material target, float endValue, float duration)
            => DOTween.Alpha(() => target.color, c => target.color = c, endValue, duration, target);
        public static Tweener DOOffset(this Material target, Vector2 endValue, float duration)
            => DOTween.Make(() => target.mainTextureOffset, v => target.mainTextureOffset = v, (s, f) => s + (endValue - s) * f, duration, target);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => DOTween.Float(() => target.volume, v => target.volume = v, endValue, duration, target);
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vector(() => target.position, v => target.position = v, endValue, duration, target);
        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration)
            => DOTween.Vector(() => target.position, v => target.position = v, endValue, duration, target);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vector(() => target.localPosition, v => target.localPosition = v, endValue, duration, target);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => DOTween.Float(() => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, target);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vector(() => target.localScale, v => target.localScale = v, endValue, duration, target);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
            => DOTween.Float(() => target.localScale.z, z => { var s = target.localScale; s.z = z; target.localScale = s; }, endValue, duration, target);
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.Alpha(() => target.color, c => target.color = c, endValue, duration, target);
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.Float(() => target.alpha, a => target.alpha = a, endValue, duration, target);
        public static Tweener DOFade(this Image target, float endValue, float duration)
            => DOTween.Alpha(() => target.color, c => target.color = c, endValue, duration, target);
    }
}
