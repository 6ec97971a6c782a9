/// <summary>
/// The lines drawn between entities.
/// </summary>
public static class LineHelper
{
	/// <summary>
	/// Nothing in the game draws lines yet, so there are none to remove.
	/// </summary>
	public static void Reset()
	{
	}
}
