/// <summary>
/// The HUD label that debug text is written to.
/// </summary>
public static class DebugTextDisplay
{
	public static UILabel staticDebugLabel;
}
