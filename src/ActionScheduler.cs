/*
 * Runs callbacks after a delay counted in fixed updates. Each ScheduledAction converts seconds to
 * a tick count. Tick is called once per fixed step; it counts every entry down, then fires and
 * removes the ones that reach zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct ScheduledAction
{
	public int fixedUpdatesBeforeComplete;

	public Action onComplete;

	public ScheduledAction(float seconds, Action onComplete)
	{
		// Rounds up; for example, 0.05 s with 0.02 s steps gives 3 ticks.
		fixedUpdatesBeforeComplete = (int)Mathf.Ceil(seconds / Time.fixedDeltaTime);
		this.onComplete = onComplete;
	}
}

public class ActionScheduler
{
	private List<ScheduledAction> actions;

	public ActionScheduler()
	{
		actions = new List<ScheduledAction>();
	}

	public void Add(float time, Action action)
	{
		actions.Add(new ScheduledAction(time, action));
	}

	public void Reset()
	{
		actions.Clear();
	}

	public void Tick()
	{
		for (int i = actions.Count - 1; i >= 0; i--)
		{
			ScheduledAction scheduledAction = actions[i];
			scheduledAction.fixedUpdatesBeforeComplete--;
			if (scheduledAction.fixedUpdatesBeforeComplete <= 0)
			{
				scheduledAction.onComplete();
				actions.RemoveAt(i);
			}
			else
			{
				// The struct was copied out of the list, so the decremented count must be written
				// back.
				actions[i] = scheduledAction;
			}
		}
	}
}
