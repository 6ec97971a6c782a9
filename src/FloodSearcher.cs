using System;
using System.Collections.Generic;

/// <summary>
/// A breadth-first flood over the world grid from one cell, giving each reachable cell its step
/// distance. Cells blocked or under a building stop the flood. Searchers are pooled; the pool
/// size is how many floods may run per fixed update.
/// </summary>
public class FloodSearcher
{
	private static Stack<FloodSearcher> s_pool = new Stack<FloodSearcher>();

	public static int PoolSize { get; private set; }

	public int[,] distances;
	private Queue<int> m_open = new Queue<int>();

	public static void InitPool(int size)
	{
		s_pool.Clear();
		PoolSize = size;
		for (int i = 0; i < size; i++)
		{
			s_pool.Push(new FloodSearcher());
		}
	}

	/// <summary>
	/// Null when every searcher is in use.
	/// </summary>
	public static FloodSearcher Acquire()
	{
		return s_pool.Count > 0 ? s_pool.Pop() : null;
	}

	public static void Release(FloodSearcher searcher)
	{
		s_pool.Push(searcher);
	}

	/// <summary>
	/// Unreached cells hold -1.
	/// </summary>
	public int[,] Search(World world, int startX, int startY)
	{
		distances = new int[world.Width, world.Height];
		for (int x = 0; x < world.Width; x++)
		{
			for (int y = 0; y < world.Height; y++)
			{
				distances[x, y] = -1;
			}
		}
		m_open.Clear();
		if (!world.IsValid(startX, startY))
		{
			return distances;
		}
		distances[startX, startY] = 0;
		m_open.Enqueue(startY * world.Width + startX);
		int blocking = (int)(World.GridCode.Blocked | World.GridCode.Building);
		while (m_open.Count > 0)
		{
			int cell = m_open.Dequeue();
			int cx = cell % world.Width;
			int cy = cell / world.Width;
			foreach (int[] step in new int[][] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
			{
				int nx = cx + step[0];
				int ny = cy + step[1];
				if (world.IsValid(nx, ny) && distances[nx, ny] < 0 && (world.GetCodes(nx, ny) & blocking) == 0)
				{
					distances[nx, ny] = distances[cx, cy] + 1;
					m_open.Enqueue(ny * world.Width + nx);
				}
			}
		}
		return distances;
	}
}
