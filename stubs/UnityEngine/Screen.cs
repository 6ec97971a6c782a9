// Stand-in for UnityEngine.Screen (Unity engine): the window size (settable by the host, nothing is drawn) and the sleep setting.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}
}
