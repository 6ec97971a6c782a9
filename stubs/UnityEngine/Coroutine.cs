// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine; steps its enumerator, running yielded enumerators nested and waiting on yielded waits.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal Coroutine m_waitFor;
		double m_resumeAt = -1;
		int m_resumeFrame;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			m_done = true;
			m_stack.Clear();
		}

		/// <summary>True when the wait of the last yield is over in the current frame.</summary>
		internal bool IsDue()
		{
			if (m_waitFor != null)
			{
				return m_waitFor.m_done;
			}
			if (m_resumeAt >= 0)
			{
				return Time.s_time >= m_resumeAt;
			}
			return Time.frameCount >= m_resumeFrame;
		}

		/// <summary>Runs the coroutine up to its next yield.</summary>
		internal void Step()
		{
			m_waitFor = null;
			m_resumeAt = -1;
			while (!m_done)
			{
				if (m_owner.m_destroyed)
				{
					Stop();
					return;
				}
				IEnumerator top = m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Stop();
					Engine.Report(e);
					return;
				}
				// The step may have stopped this coroutine, e.g. by switching its own object off.
				if (m_done)
				{
					return;
				}
				if (!moved)
				{
					m_stack.Pop();
					if (m_stack.Count == 0)
					{
						m_done = true;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					m_stack.Push(nested);
					continue;
				}
				if (current is Coroutine other)
				{
					if (other.m_done)
					{
						continue;
					}
					m_waitFor = other;
					return;
				}
				if (current is WaitForSeconds wait)
				{
					m_resumeAt = Time.s_time + wait.m_seconds;
					return;
				}
				m_resumeFrame = Time.frameCount + 1;
				return;
			}
		}
	}
}
