/*
 * Forwards calls under the MiveRix namespace to THUtils. Singleton adds no members to its base,
 * and the static helpers pass their arguments on unchanged, apart from IsBetween, which does its
 * own test.
 */
using System;
using UnityEngine;
using RangeFloat = AdvancedInspector.RangeFloat;

// The library's older name. Its singletons share the THUtils registration, so
// MiveRix.Singleton<X>.Instance also reaches THUtils singletons.
namespace MiveRix
{
    public class Singleton<T> : THUtils.Singleton<T> where T : THUtils.Singleton<T>
    {
    }

    public static class UnityUtils
    {
        public static void SetGameObjectActiveAll(Component[] components, bool active)
        {
            THUtils.UnityUtils.SetGameObjectActiveAll(components, active);
        }

        /// <summary>
        /// Both bounds count as inside: with min 2 and max 5, both 2 and 5 return true.
        /// </summary>
        public static bool IsBetween(this float value, RangeFloat range)
        {
            return value >= range.min && value <= range.max;
        }

        public static float RandomBetween(this RangeFloat range)
        {
            return THUtils.UnityUtils.RandomBetween(range);
        }
    }

    public static class MonoBehaviourExtensions
    {
        public static Coroutine DelayExec(this MonoBehaviour behaviour, float delay, Action action)
        {
            return THUtils.MonoBehaviourExtensions.DelayExec(behaviour, delay, action);
        }
    }
}
