// Stand-in for UnityEngine's Random (the engine is not rebuilt here): a System.Random with a fixed seed behind Unity's calls.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		// Every run repeats: the sequence starts again with the engine.
		static Random() { Runner.Resetting += () => rng = new System.Random(0); }

		public static float value => (float)rng.NextDouble();
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
		public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? rng.Next(max + 1, min + 1) : min;

		public static Vector2 insideUnitCircle
		{
			get { double a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(rng.NextDouble()); return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a))); }
		}
	}
}
