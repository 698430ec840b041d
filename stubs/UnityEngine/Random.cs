// Stand-in for UnityEngine's Random (the engine is not rebuilt here): a seedable System.Random behind Unity's calls.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);
		static int _seed;

		public static int seed { get => _seed; set => InitState(value); }
		public static void InitState(int s) { _seed = s; rng = new System.Random(s); }

		public static float value => (float)rng.NextDouble();
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
		public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? rng.Next(max + 1, min + 1) : min;

		public static Vector2 insideUnitCircle
		{
			get { double a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(rng.NextDouble()); return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a))); }
		}
		public static Vector3 onUnitSphere
		{
			get { double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(1 - z * z); return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z); }
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
	}
}
