/// <summary>
/// Sends a dialog analytics event of kind global_message carrying the message key.
/// </summary>
public class DialogEvent : Analytics.Event
{
	public void GlobalMessage(string messageKey)
	{
		Send("dialog", "kind", "global_message", "message", messageKey);
	}
}
