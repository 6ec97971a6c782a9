// Stand-in for UnityEngine.Random (Unity engine): seeded random numbers (a fixed seed, so runs repeat; Engine.Reset starts it again).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random(0);

		/// <summary>An int from min (inclusive) to max (exclusive); min when max &lt;= min.</summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : s_random.Next(min, max);
		}

		internal static void Reset()
		{
			s_random = new System.Random(0);
		}
	}
}
