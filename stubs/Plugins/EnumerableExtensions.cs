// Stand-in for the outside helper library's `_foreach()` extension, which the game puts on the
// collection of a foreach loop. It enumerates the collection as it is, in its own order.
using System.Collections.Generic;

public static class EnumerableExtensions
{
	public static IEnumerable<T> _foreach<T>(this IEnumerable<T> source)
	{
		foreach (T item in source)
		{
			yield return item;
		}
	}
}
