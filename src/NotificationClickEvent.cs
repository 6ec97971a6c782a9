/// <summary>
/// Sends a notification_click analytics event carrying the notification's id and payload.
/// </summary>
public class NotificationClickEvent : Analytics.Event
{
	public void ClickNotif(string notificationId, string payload)
	{
		Send("notification_click", "id", notificationId, "payload", payload);
	}
}
