// Stand-in for Prime31's GoogleCloudMessagingManager: the events through which a registration is
// answered. On a device the plug-in's Java code calls the methods below; here a caller (a test)
// calls them, and they raise the events.
using System;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		/// <summary>Raised with the registration id.</summary>
		public static event Action<string> registrationSucceededEvent;
		/// <summary>Raised with the error message.</summary>
		public static event Action<string> registrationFailedEvent;

		public static void registrationSucceeded(string registrationId)
		{
			if (registrationSucceededEvent != null)
			{
				registrationSucceededEvent(registrationId);
			}
		}
	}
}
