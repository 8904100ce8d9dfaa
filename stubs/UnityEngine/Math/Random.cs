// Stand-in for the Unity engine: Random (Range int max-exclusive, float max-inclusive, value, seed).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();
		static int currentSeed;

		public static int seed
		{
			get => currentSeed;
			set { currentSeed = value; rng = new System.Random(value); }
		}

		// [min, max): max excluded; equal bounds give min, reversed bounds give (max, min].
		public static int Range(int min, int max)
		{
			if (max == min) return min;
			return max > min ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
		}

		// [min, max]: both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;

		// 0..1 inclusive.
		public static float value => (float)(rng.Next(0, 1 << 24) / (double)((1 << 24) - 1));
	}
}
