// Stand-in for the Adjust SDK's AdjustConfig (com.adjust.sdk): the settings Adjust.start is
// given, kept as set.
namespace com.adjust.sdk
{
	/// <summary>
	/// Setters only store their arguments in matching public fields; the constructor fixes token
	/// and environment.
	/// </summary>
	public class AdjustConfig
	{
		public readonly string appToken;
		public readonly AdjustEnvironment environment;
		public AdjustLogLevel logLevel = AdjustLogLevel.Info;
		public bool eventBufferingEnabled = false;
		public bool launchDeferredDeeplink = true;
		public long secretId;
		public long info1;
		public long info2;
		public long info3;
		public long info4;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			this.logLevel = logLevel;
		}

		public void setEventBufferingEnabled(bool eventBufferingEnabled)
		{
			this.eventBufferingEnabled = eventBufferingEnabled;
		}

		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
		{
			this.launchDeferredDeeplink = launchDeferredDeeplink;
		}

		public void setAppSecret(long secretId, long info1, long info2, long info3, long info4)
		{
			this.secretId = secretId;
			this.info1 = info1;
			this.info2 = info2;
			this.info3 = info3;
			this.info4 = info4;
		}
	}
}
