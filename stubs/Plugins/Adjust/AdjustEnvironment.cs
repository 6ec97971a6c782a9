// Stand-in for the Adjust SDK's AdjustEnvironment (com.adjust.sdk).
namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production
	}
}
