/// <summary>
/// Runs the game's queued floods over the world grid. Nothing in this client queues a flood, so
/// there is nothing to run or to forget.
/// </summary>
public static class FloodSearchManager
{
	public static void FixedUpdate()
	{
	}

	public static void DirtyAllLandmarks()
	{
	}

	public static void Reset()
	{
	}
}
