using System.Collections.Generic;

/// <summary>
/// A pool that creates items with its Allocator, resets them with its Resetter when they come
/// back, and tracks which items are handed out. Returning an item that is not out does nothing,
/// so an item forced back by ReturnAll may still be returned by its holder later.
/// </summary>
public class TrackingPool<T> where T : class
{
	public delegate T Allocator();
	public delegate void Resetter(T item);

	private Allocator m_allocator;
	private Resetter m_resetter;
	private Stack<T> m_available = new Stack<T>();
	private HashSet<T> m_used = new HashSet<T>(ReferenceEqualityComparer.Instance);

	public TrackingPool(Allocator allocator, Resetter resetter)
	{
		m_allocator = allocator;
		m_resetter = resetter;
	}

	public int UsedCount
	{
		get { return m_used.Count; }
	}

	/// <summary>
	/// Creates items until at least count are available.
	/// </summary>
	public void MakeAvailable(int count)
	{
		while (m_available.Count < count)
		{
			m_available.Push(m_allocator());
		}
	}

	public T Acquire()
	{
		T item = m_available.Count > 0 ? m_available.Pop() : m_allocator();
		m_used.Add(item);
		return item;
	}

	public void Return(T item)
	{
		if (m_used.Remove(item))
		{
			m_resetter(item);
			m_available.Push(item);
		}
	}

	public void ReturnAll()
	{
		foreach (T item in m_used)
		{
			m_resetter(item);
			m_available.Push(item);
		}
		m_used.Clear();
	}
}
