/*
 * One shared Random instance backs a double helper and an in-place Fisher–Yates shuffle.
 */
using System;
using System.Collections.Generic;

namespace Machinations {
    public static class RandomUtils {
        public static double NextDouble() {
            return Random.NextDouble();
        }

        public static void Shuffle<T>(this IList<T> list) {
            var n = list.Count;
            while (n > 1) {
                n--;
                // k ranges over 0..n, so each element can stay put or swap with an earlier one.
                int k = Random.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static Random Random = new Random();
    }
}
