using System.Collections.Generic;

/// <summary>
/// Compares TagEnum keys without boxing them, for dictionaries and sets keyed by tag.
/// </summary>
public sealed class TagEnumComparer : IEqualityComparer<TagEnum>
{
	public static readonly TagEnumComparer Instance = new TagEnumComparer();

	public bool Equals(TagEnum x, TagEnum y)
	{
		return x == y;
	}

	public int GetHashCode(TagEnum tag)
	{
		return (int)tag;
	}
}
