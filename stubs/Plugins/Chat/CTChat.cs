// Stand-in for the chat SDK's CTChat (Cyletix.Chat). The game pumps the SDK from a coroutine
// four times a second. There is no chat server here: a connection to an alliance's channel is
// accepted in process and the channel keeps what is posted to it, so Update has nothing to tick.
using System.Collections.Generic;

namespace Cyletix.Chat
{
	public static class CTChat
	{
		/// <summary>
		/// What was posted to each connected alliance channel, by alliance id.
		/// </summary>
		public static readonly Dictionary<int, List<string>> allianceChannels = new Dictionary<int, List<string>>();

		public static void Update()
		{
		}

		public static bool Connect(int allianceId)
		{
			if (!allianceChannels.ContainsKey(allianceId))
			{
				allianceChannels[allianceId] = new List<string>();
			}
			return true;
		}

		public static void Post(int allianceId, string message)
		{
			allianceChannels[allianceId].Add(message);
		}
	}
}
