// Stand-in for Unity's Random: a seeded pseudo-random source shared by the whole game.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random source = new System.Random();

		// PlayerLoop.Reset starts every run from the same seed, so a run gives the same result every time.
		internal static void ResetSeed() => source = new System.Random(0);

		// In [0, 1], both ends included.
		public static float value => (float)(source.Next(0x1000001) / (double)0x1000000);

		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max > min ? source.Next(min, max) : min;
		public static int RandomRange(int min, int max) => Range(min, max);

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), angle = value * Mathf.PI * 2f, r = Mathf.Sqrt(1f - z * z);
				return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
			}
		}
	}
}
