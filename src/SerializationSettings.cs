/// <summary>
/// Depth limits for Util.JsonSerialize(value, maxDepth): callers pass a number of levels (25)
/// or all.
/// </summary>
public static class SerializationSettings
{
	/// <summary>No depth limit: every level is serialized.</summary>
	public const int all = int.MaxValue;
}
