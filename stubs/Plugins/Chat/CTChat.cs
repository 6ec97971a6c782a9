// Stand-in for the chat SDK's CTChat (Cyletix.Chat). The game pumps the SDK from a coroutine
// four times a second; the SDK is never connected here (no chat server is reachable), so
// Update has nothing to tick.
namespace Cyletix.Chat
{
	public static class CTChat
	{
		public static void Update()
		{
		}
	}
}
