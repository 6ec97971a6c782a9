using System;
using System.Collections.Generic;

/// <summary>
/// A pooled list: disposing it hands it back through the release action it was made with.
/// </summary>
public class ReleasableList<T> : IDisposable
{
	private List<T> m_list;
	private Action<ReleasableList<T>> m_onRelease;

	public ReleasableList(List<T> list, Action<ReleasableList<T>> onRelease)
	{
		m_list = list;
		m_onRelease = onRelease;
	}

	public List<T> List
	{
		get { return m_list; }
	}

	public void Dispose()
	{
		m_onRelease(this);
	}
}
