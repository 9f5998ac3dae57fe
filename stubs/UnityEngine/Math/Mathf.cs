// Stand-in for Unity's engine API (UnityEngine): Mathf and Random (xorshift128 seeded by InitState, as Unity's).
using System;

namespace UnityEngine
{
    public struct Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float DeltaAngle(float a, float b)
        {
            float d = (b - a) % 360f;
            if (d < 0) d += 360;
            return d > 180 ? d - 360 : d;
        }
        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
        public static float MoveTowards(float a, float b, float maxDelta) => Abs(b - a) <= maxDelta ? b : a + Math.Sign(b - a) * maxDelta;
    }

    public static class Random
    {
        static uint _x, _y, _z, _w;
        /// <summary>
        /// This stub seeds with 0, so the sequence repeats on every run unless InitState is called.
        /// Unity seeds its generator differently on each launch.
        /// </summary>
        static Random() => InitState(0);

        public static void InitState(int seed)
        {
            _x = (uint)seed; _y = _x * 1812433253u + 1; _z = _y * 1812433253u + 1; _w = _z * 1812433253u + 1;
        }

        static uint Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y; _y = _z; _z = _w;
            return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
        }

        // [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFF) / 8388607f;
        public static float Range(float min, float max) => min + (max - min) * value;
        // max excluded.
        public static int Range(int min, int max) =>
            max > min ? min + (int)(Next() % (uint)(max - min)) : max < min ? min - (int)(Next() % (uint)(min - max)) : min;
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2 * Mathf.PI), r = (float)Math.Sqrt(1 - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2 * Mathf.PI), r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }
    }
}
