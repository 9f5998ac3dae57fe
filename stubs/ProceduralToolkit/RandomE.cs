// Stand-in for ProceduralToolkit (Syomus): the random-pick and colour helpers the game calls, all randomness from
// UnityEngine.Random. The List<T> Shuffle binds before LINQ's Enumerable.Shuffle, which would only return a copy.
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralToolkit
{
    public static class RandomE
    {
        public static T GetRandom<T>(this List<T> list) => list[Random.Range(0, list.Count)];
        public static T GetRandom<T>(this T[] array) => array[Random.Range(0, array.Length)];

        // Removes and returns a random element.
        public static T PopRandom<T>(this List<T> list)
        {
            int i = Random.Range(0, list.Count);
            T item = list[i];
            list.RemoveAt(i);
            return item;
        }

        // Fisher-Yates, in place.
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T t = list[i]; list[i] = list[j]; list[j] = t;
            }
        }
    }

    public static class ColorE
    {
        public static Color WithA(this Color color, float a) { color.a = a; return color; }
    }
}
