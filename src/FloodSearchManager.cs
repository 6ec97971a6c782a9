using System;
using System.Collections.Generic;

/// <summary>
/// Runs queued floods over the world grid, as many per fixed update as there are searchers, and
/// keeps the floods of landmark cells until they are dirtied.
/// </summary>
public static class FloodSearchManager
{
	private class Request
	{
		public int x;
		public int y;
		public Action<int[,]> onDone;
	}

	private static Queue<Request> s_requests = new Queue<Request>();
	private static Dictionary<int, int[,]> s_landmarks = new Dictionary<int, int[,]>();

	/// <summary>
	/// A landmark cell already flooded answers from its kept result on the next fixed update.
	/// </summary>
	public static void RequestLandmark(int x, int y, Action<int[,]> onDone)
	{
		s_requests.Enqueue(new Request { x = x, y = y, onDone = onDone });
	}

	public static void FixedUpdate()
	{
		World world = Main.GetInstance().GetWorld();
		int budget = FloodSearcher.PoolSize;
		while (s_requests.Count > 0 && budget > 0)
		{
			Request request = s_requests.Dequeue();
			int key = request.y * world.Width + request.x;
			int[,] distances;
			if (!s_landmarks.TryGetValue(key, out distances))
			{
				FloodSearcher searcher = FloodSearcher.Acquire();
				distances = searcher.Search(world, request.x, request.y);
				FloodSearcher.Release(searcher);
				s_landmarks[key] = distances;
				budget--;
			}
			request.onDone(distances);
		}
	}

	/// <summary>
	/// Forgets every kept flood, so the next requests flood the grid as it is now.
	/// </summary>
	public static void DirtyAllLandmarks()
	{
		s_landmarks.Clear();
	}

	public static void Reset()
	{
		s_requests.Clear();
		s_landmarks.Clear();
	}
}
