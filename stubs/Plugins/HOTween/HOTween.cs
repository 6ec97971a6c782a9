// Stand-in for HOTween (Holoville.HOTween): the tween engine's static entry point. The game only
// kills all tweens on reset; no tween is ever created through this stand-in, so Kill has none
// to stop.
namespace Holoville.HOTween
{
	public static class HOTween
	{
		public static void Kill()
		{
		}
	}
}
