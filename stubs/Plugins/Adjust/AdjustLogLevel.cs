// Stand-in for the Adjust SDK's AdjustLogLevel (com.adjust.sdk).
namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Verbose = 1,
		Debug,
		Info,
		Warn,
		Error,
		Assert,
		Suppress
	}
}
