// Stand-in for UnityEngine.Mathf and UnityEngine.Random (Unity core maths): float maths helpers with
// Unity's semantics, and random numbers drawn from System.Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        // Smallest positive float, as Unity's Mathf.Epsilon.
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }

        public static float Acos(float f)
        {
            return (float)Math.Acos(f);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        // Logarithm of f in base p.
        public static float Log(float f, float p)
        {
            return (float)Math.Log(f, p);
        }

        // Rounds half-way values to the even neighbour, as Unity does.
        public static float Round(float f)
        {
            return (float)Math.Round(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        // Linear blend from a to b, t clamped to 0..1.
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        // Blend from 'from' to 'to' eased in and out by 3t^2 - 2t^3, t clamped to 0..1.
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        // True when a and b differ by less than a small, magnitude-relative amount.
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        private static readonly object Gate = new object();

        // A float in 0..1 (both ends included, as Unity's).
        public static float value
        {
            get
            {
                lock (Gate)
                {
                    return (float)(Source.Next(0, 16777217) / 16777216d);
                }
            }
        }

        // A point inside the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var point = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (Vector3.Dot(point, point) <= 1f)
                    {
                        return point;
                    }
                }
            }
        }

        // A float between minInclusive and maxInclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // An int from minInclusive up to but not including maxExclusive; min when both are equal.
        // With max below min the result lies in (max, min], as Unity's.
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (Gate)
            {
                if (minInclusive < maxExclusive)
                {
                    return Source.Next(minInclusive, maxExclusive);
                }
                if (minInclusive == maxExclusive)
                {
                    return minInclusive;
                }
                return maxExclusive + 1 + Source.Next(0, minInclusive - maxExclusive);
            }
        }
    }
}
