// Stand-in for the Adjust SDK's AdjustEvent (com.adjust.sdk): an attribution event named by its
// token.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public readonly string eventToken;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}
	}
}
