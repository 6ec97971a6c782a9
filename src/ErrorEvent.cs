/// <summary>
/// Sends an "error" analytics event with type, where and detail.
/// </summary>
public class ErrorEvent : Analytics.Event
{
	public void Error(string errorType, string where, string detail)
	{
		Send("error", "type", errorType, "where", where, "detail", detail);
	}
}
