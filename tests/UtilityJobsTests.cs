/*
 * Exercises three engine utilities. A two-thread pool is filled with actions before Start and
 * drained by Wait. A scheduler counts fixed steps on each Tick. A static update hook raises its
 * events from a single updater component.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class UtilityJobsTests : EngineTestBase
{
	[Fact]
	public void ThreadPoolRunsQueuedActionsOnItsThreadsAndWaitReturnsWhenDone()
	{
		CALLALIOThreadPool pool = new CALLALIOThreadPool(2);
		int testThread = Thread.CurrentThread.ManagedThreadId;
		List<int> threads = new List<int>();
		for (int i = 0; i < 6; i++)
		{
			// Each action sleeps, then records its worker's thread id under a lock, because both
			// workers add to the same list.
			pool.Enqueue(() =>
			{
				Thread.Sleep(20);
				lock (threads)
				{
					threads.Add(Thread.CurrentThread.ManagedThreadId);
				}
			});
		}
		// An action that throws leaves its thread free for the rest.
		pool.Enqueue(() => { throw new InvalidOperationException("a failing action"); });
		pool.Start();
		pool.Wait(5);

		Assert.False(pool.Busy);
		// Six ids, not seven: the throwing action records none.
		Assert.Equal(6, threads.Count);
		Assert.DoesNotContain(testThread, threads);
		pool.Terminate();
	}

	[Fact]
	public void ActionSchedulerFiresAfterTheRoundedUpNumberOfFixedSteps()
	{
		Time.fixedDeltaTime = 0.02f;
		ActionScheduler scheduler = new ActionScheduler();
		int fired = 0;
		// 0.05 s over 0.02 s steps is 2.5 steps, rounded up to 3, so it fires on the third Tick
		// and never again.
		scheduler.Add(0.05f, () => fired++);

		scheduler.Tick();
		scheduler.Tick();
		Assert.Equal(0, fired);
		scheduler.Tick();
		Assert.Equal(1, fired);
		scheduler.Tick();
		Assert.Equal(1, fired);
	}

	[Fact]
	public void UpdateDelegateCreatesOneUpdaterAndRaisesBothEventsEachFixedStep()
	{
		int updated = 0;
		int fixedUpdated = 0;
		UpdateDelegate.ElapsedTimeDelegate onUpdated = d => updated++;
		UpdateDelegate.ElapsedTimeDelegate onFixed = d => fixedUpdated++;
		UpdateDelegate.Updated += onUpdated;
		UpdateDelegate.FixedUpdated += onFixed;
		try
		{
			UpdateDelegate.Start();
			// Calling Start a second time must not add another updater component.
			UpdateDelegate.Start();
			Assert.Single(UnityEngine.Object.FindObjectsOfType<UpdateDelegateComponent>());

			Time.fixedDeltaTime = 0.02f;
			// A 0.1 s frame at 0.02 s steps gives 5 fixed steps, and each raises both events once.
			Engine.RunFrame(0.1f);

			Assert.Equal(5, fixedUpdated);
			Assert.Equal(5, updated);
		}
		finally
		{
			// The events are static, so the handlers are removed even when an assert fails, which
			// keeps them out of later tests.
			UpdateDelegate.Updated -= onUpdated;
			UpdateDelegate.FixedUpdated -= onFixed;
		}
	}
}
