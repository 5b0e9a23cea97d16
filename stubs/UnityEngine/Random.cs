// Stand-in for the Unity engine (UnityEngine.Random): a seedable pseudo-random source.
// Random.InitState(seed) restarts the sequence (the player passes --seed); unseeded it starts from seed 0.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random(0);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// 0..1 (inclusive).
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        /// min..max, both inclusive.
        public static float Range(float min, float max) => min + (max - min) * value;

        /// min..max-1 (max exclusive); min when they are equal; for min > max, max+1..min.
        public static int Range(int min, int max)
        {
            if (max == min) return min;
            if (max > min) return rng.Next(min, max);
            return max + 1 + rng.Next(0, min - max);
        }
    }
}
