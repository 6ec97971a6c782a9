// Stand-in for Prime31's GoogleCloudMessaging: push-notification registration. There is no
// device or Google service here: the calls are recorded for a caller (a test) to read, and the
// answer comes only through GoogleCloudMessagingManager.
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleCloudMessaging
	{
		public static readonly List<string> registeredSenderIds = new List<string>();
		public static int notificationChecks = 0;

		public static void checkForNotifications()
		{
			notificationChecks++;
		}

		public static void register(string gcmSenderId)
		{
			registeredSenderIds.Add(gcmSenderId);
		}
	}
}
