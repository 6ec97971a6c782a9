// Stand-in for UnityEngine.Time (Unity engine): game time, advanced only by Engine.RunFrame by the frame's step (never by the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time;
		internal static double s_fixedTime;
		internal static double s_realtime;
		static float s_deltaTime;

		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;

		public static float time
		{
			get { return (float)(Engine.s_inFixedStep ? s_fixedTime : s_time); }
		}

		public static float deltaTime
		{
			get { return Engine.s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
		}

		public static float unscaledDeltaTime { get; private set; }

		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)s_realtime; }
		}

		internal static void Advance(float step)
		{
			unscaledDeltaTime = step;
			// deltaTime is the step times timeScale with no cap, unlike Unity, which clamps it to
			// Time.maximumDeltaTime.
			s_deltaTime = step * timeScale;
			s_time += s_deltaTime;
			s_realtime += step;
			frameCount++;
		}

		internal static void Reset()
		{
			s_time = 0;
			s_fixedTime = 0;
			s_realtime = 0;
			s_deltaTime = 0f;
			unscaledDeltaTime = 0f;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}
}
