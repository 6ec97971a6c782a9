// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode GUI; nothing is drawn and there is no input, so a window runs its contents and no button is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static void Label(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
