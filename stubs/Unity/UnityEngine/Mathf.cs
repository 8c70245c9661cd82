// Stand-in for Unity's Mathf and Random: only the members the built code calls.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>An integer from min (included) to max (excluded), as Unity's int overload.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
    }
}
