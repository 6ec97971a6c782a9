/// <summary>
/// The pool of grid flood searchers, one per flood that may run in a fixed update. Nothing in
/// this client floods the grid (see FloodSearchManager), so the pool holds nothing.
/// </summary>
public class FloodSearcher
{
	public static void InitPool(int size)
	{
	}
}
