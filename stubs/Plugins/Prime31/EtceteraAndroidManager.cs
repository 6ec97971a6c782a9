// Stand-in for Prime31 Etcetera's EtceteraAndroidManager: the events through which the native
// side answers. On a device the plug-in's Java code calls the methods below; here a caller (a
// test) calls them to play the user's answer, and they raise the events.
using System;

public static class EtceteraAndroidManager
{
	/// <summary>Raised with the label of the alert button pressed.</summary>
	public static event Action<string> alertButtonClickedEvent;
	/// <summary>Raised when an alert is dismissed with back.</summary>
	public static event Action alertCancelledEvent;
	/// <summary>Raised with the data of the notification the app was opened from.</summary>
	public static event Action<string> notificationReceivedEvent;

	public static void alertButtonClicked(string positiveButton)
	{
		if (alertButtonClickedEvent != null)
		{
			alertButtonClickedEvent(positiveButton);
		}
	}

	public static void alertCancelled()
	{
		if (alertCancelledEvent != null)
		{
			alertCancelledEvent();
		}
	}
}
