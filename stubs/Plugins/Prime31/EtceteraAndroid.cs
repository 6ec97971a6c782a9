// Stand-in for Prime31 Etcetera's EtceteraAndroid: the native Android dialogs, toasts, e-mail
// composer and local notification check. There is no device here: each call is recorded in the
// public static lists/fields below for a caller (a test) to read, and nothing answers by itself.
// The answers a device would give are raised through EtceteraAndroidManager.
using System.Collections.Generic;

public static class EtceteraAndroid
{
	public class Alert
	{
		public string title;
		public string message;
		public string positiveButton;
		/// <summary>null for a one-button alert.</summary>
		public string negativeButton;
	}

	public class Email
	{
		public string to;
		public string subject;
		public string body;
		public bool isHTML;
	}

	public class Toast
	{
		public string text;
		public bool useShortDuration;
	}

	public static int alertDialogTheme = 0;
	public static readonly List<Alert> alerts = new List<Alert>();
	public static readonly List<Email> emails = new List<Email>();
	public static readonly List<Toast> toasts = new List<Toast>();
	public static int notificationChecks = 0;

	public static void setAlertDialogTheme(int theme)
	{
		alertDialogTheme = theme;
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, null);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		alerts.Add(new Alert { title = title, message = message, positiveButton = positiveButton, negativeButton = negativeButton });
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		emails.Add(new Email { to = toAddress, subject = subject, body = text, isHTML = isHTML });
	}

	public static void showToast(string text, bool useShortDuration)
	{
		toasts.Add(new Toast { text = text, useShortDuration = useShortDuration });
	}

	/// <summary>
	/// On a device this reports, through notificationReceivedEvent, a notification the app was
	/// opened from. Here it only counts the check.
	/// </summary>
	public static void checkForNotifications()
	{
		notificationChecks++;
	}
}
