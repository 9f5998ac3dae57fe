using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;
using UnityEngine;
using Random = UnityEngine.Random;
using RangeFloat = AdvancedInspector.RangeFloat;
using RangeInt = AdvancedInspector.RangeInt;

namespace THUtils
{
    public static class UnityUtils
    {
        /// <summary>
        /// With recursive, the children get the layer too, except the given transforms and
        /// everything below them.
        /// </summary>
        public static void SetLayer(GameObject gameObject, string layerName, bool recursive = false, params Transform[] except)
        {
            SetLayer(gameObject.transform, LayerMask.NameToLayer(layerName), recursive, except);
        }

        private static void SetLayer(Transform transform, int layer, bool recursive, Transform[] except)
        {
            transform.gameObject.layer = layer;
            if (!recursive) return;
            foreach (Transform child in transform)
            {
                if (Array.IndexOf(except, child) < 0)
                {
                    SetLayer(child, layer, true, except);
                }
            }
        }

        public static float RandomBetween(this RangeFloat range)
        {
            return Random.Range(range.min, range.max);
        }

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static int RandomBetween(this RangeInt range)
        {
            return Random.Range(range.min, range.max + 1);
        }

        public static bool IsBetween(this RangeInt range, float value)
        {
            return value >= range.min && value <= range.max;
        }

        /// <summary>
        /// Linear and unclamped: fromMin gives toMin, fromMax gives toMax.
        /// </summary>
        public static float Map(this float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return (value - fromMin) / (fromMax - fromMin) * (toMax - toMin) + toMin;
        }

        public static float Remap(this float value, float from1, float to1, float from2, float to2)
        {
            return Map(value, from1, to1, from2, to2);
        }

        public static Vector3 ToVector3(this float value)
        {
            return new Vector3(value, value, value);
        }

        public static void SetGameObjectActiveAll<TC>(TC[] components, bool active) where TC : Component
        {
            foreach (var component in components)
            {
                component.gameObject.SetActive(active);
            }
        }

        public static void SetActiveAll(GameObject[] gameObjects, bool active)
        {
            foreach (var gameObject in gameObjects)
            {
                gameObject.SetActive(active);
            }
        }

        public static T[] THToSingleArray<T>(this T item)
        {
            return new[] {item};
        }

        public static Vector3 ProjectPointOnPlane(this Vector3 point, Vector3 planeNormal, Vector3 planePoint)
        {
            planeNormal.Normalize();
            return point - Vector3.Dot(planeNormal, point - planePoint) * planeNormal;
        }

        /// <summary>
        /// Weighted by Probability, leaving out the excluded items. Only when nothing with a
        /// weight is left does it return the first remaining item (or the default).
        /// </summary>
        public static T ChooseRandom<T>(this List<ProbabilityItem<T>> items, params ProbabilityItem<T>[] exclude)
        {
            var pool = items.Where(o => Array.IndexOf(exclude, o) < 0).ToList();
            var pick = Random.Range(0f, pool.Sum(o => o.Probability));
            foreach (var item in pool)
            {
                if (item.Probability > 0 && (pick -= item.Probability) <= 0) return item.Item;
            }
            return pool.Count > 0 ? pool[0].Item : default(T);
        }

        /// <summary>
        /// Up to amount items at distinct random places of the source; fewer when it is shorter.
        /// </summary>
        public static List<T> GetRandomAmount<T>(this IEnumerable<T> source, int amount)
        {
            var left = source.ToList();
            var result = new List<T>();
            while (result.Count < amount && left.Count > 0)
            {
                result.Add(left.PopRandom());
            }
            return result;
        }
    }

    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Runs the action after the delay as a coroutine of the receiver (a delay of 0 means the
        /// next frame). Realtime waits in unscaled time, so it also runs while paused. The last
        /// flag is accepted for the callers and not used.
        /// </summary>
        public static Coroutine DelayExec(this MonoBehaviour behaviour, float delay, Action action, bool realtime = false, bool unused = true)
        {
            return behaviour.StartCoroutine(Delay(delay, action, realtime));
        }

        private static IEnumerator Delay(float delay, Action action, bool realtime)
        {
            if (delay <= 0) yield return null;
            else if (realtime) yield return new WaitForSecondsRealtime(delay);
            else yield return new WaitForSeconds(delay);
            action();
        }

        /// <summary>
        /// Runs the action once the condition holds, testing it now and then every frame (or
        /// every checkInterval seconds).
        /// </summary>
        public static Coroutine DelayUntil(this MonoBehaviour behaviour, Func<bool> condition, Action action, float checkInterval = 0)
        {
            return behaviour.StartCoroutine(Until(condition, action, checkInterval));
        }

        private static IEnumerator Until(Func<bool> condition, Action action, float checkInterval)
        {
            while (!condition())
            {
                yield return checkInterval > 0 ? new WaitForSeconds(checkInterval) : null;
            }
            action();
        }
    }
}
