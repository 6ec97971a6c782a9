// Stand-in for the Adjust SDK's Adjust (com.adjust.sdk): the scene component carrying the
// settings the game reads, and the static calls that start the SDK and track events. Nothing is
// sent anywhere: start keeps the config it was given and trackEvent records the event, for a
// caller (a test) to read.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
		public AdjustEnvironment environment = AdjustEnvironment.Sandbox;
		public AdjustLogLevel logLevel = AdjustLogLevel.Info;
		public bool eventBuffering = false;
		public bool launchDeferredDeeplink = true;

		/// <summary>The config of the last start, null before any.</summary>
		public static AdjustConfig startedConfig;
		public static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();

		public static void start(AdjustConfig adjustConfig)
		{
			startedConfig = adjustConfig;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			trackedEvents.Add(adjustEvent);
		}
	}
}
