/*
 * Runs queued actions on a fixed set of worker threads, with one dispatcher thread feeding them.
 * Callers Enqueue actions and call Start. The dispatcher then polls the shared queue every
 * millisecond under LOCK and hands one action to each idle ThreadPoolThread. Terminate or Dispose
 * only clear Alive; the dispatcher sees this on its next loop, stops every pool thread and drops
 * the queue and pool.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class CALLALIOThreadPool : IDisposable
{
    private List<ThreadPoolThread> pool;
    private Thread worker;
    private Queue<Action> actions;
    private readonly object LOCK = new object();

    public CALLALIOThreadPool(int maxThreads = -1)
    {
        // A negative count means one thread per processor, and zero is raised to 1. For example,
        // the default on a four-core machine gives 4 pool threads.
        maxThreads = Mathf.Clamp((maxThreads < 0) ? Environment.ProcessorCount : maxThreads
                            , 1, int.MaxValue);

        actions = new Queue<Action>();
        pool = new List<ThreadPoolThread>(maxThreads);

        for (int i = 0; i < maxThreads; i++)
        {
            // No OS thread exists yet; each ThreadPoolThread starts its own thread on its first
            // Enqueue.
            pool.Add(new ThreadPoolThread());
        }
    }

    public bool Alive { get; private set; }
    public bool Busy
    {
        get
        {
            lock (LOCK)
            {
                // Once the pool has been shut down, Busy reports false, so Wait returns at once.
                if (!Alive || pool == null || actions == null)
                {
                    return false;
                }

                if (actions.Count > 0)
                {
                    return true;
                }
                else
                {
                    for (int index = 0; index < pool.Count; index++)
                    {
                        ThreadPoolThread thread = pool[index];
                        if (!thread.Available)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }
    }

    public void Enqueue(Action action)
    {
        lock (LOCK)
        {
            actions.Enqueue(action);
        }
    }

    /// <summary>
    /// A second call is ignored while a dispatcher exists. After shutdown, DisposeInternal clears
    /// worker, but pool and actions are null by then.
    /// </summary>
    public void Start()
    {
        if (worker != null)
        {
            return;
        }

        Alive = true;

        worker = new Thread(() =>
        {
            while (Alive)
            {
                lock (LOCK)
                {
                    if (actions.Count > 0)
                    {
                        // Each idle thread gets at most one action per pass. A thread stays
                        // unavailable until it has run that action, so no thread holds a backlog.
                        for (int index = 0; index < pool.Count; index++)
                        {
                            ThreadPoolThread thread = pool[index];
                            if (thread.Available)
                            {
                                Action action = actions.Dequeue();
                                thread.Enqueue(action);
                                if (actions.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                Thread.Sleep(1);
            }

            DisposeInternal();
        });
        worker.Start();
    }

    public void Terminate()
    {
        Alive = false;
    }

    /// <summary>
    /// Polls Busy every intervalCycle milliseconds, clamped to at least 1, and blocks the caller
    /// until the queue is empty and every thread is idle.
    /// </summary>
    public void Wait(int intervalCycle = 100)
    {
        intervalCycle = Mathf.Clamp(intervalCycle, 1, int.MaxValue);
        while (Busy)
        {
            Thread.Sleep(intervalCycle);
        }
    }

    public void Dispose()
    {
        Alive = false;
    }

    private void DisposeInternal()
    {
        lock (LOCK)
        {
            Alive = false;

            foreach (var thread in pool)
            {
                thread.Terminate();
            }
            pool = null;
            actions = null;
            worker = null;
        }
    }
}

public class ThreadPoolThread : IDisposable
{
    private Thread thread;
    private Queue<Action> actions;
    private Action action;
    private readonly object LOCK = new object();

    public ThreadPoolThread()
    {
        Alive = false;
    }

    public bool Available {
        get
        {
            lock (LOCK)
            {
                // Unavailable while an action is queued or running, so a dispatched action counts
                // as busy until it returns.
                return action == null && (actions == null || actions.Count == 0);
            }
        }
    }

    public bool Alive { get; private set; }

    public void Enqueue(Action action)
    {
        if (actions == null)
        {
            actions = new Queue<Action>();
        }

        lock (LOCK)
        {
            actions.Enqueue(action);
        }

        DelayedExecution();
    }

    /// <summary>
    /// Starts the thread only once; later calls just add to the queue.
    /// </summary>
    private void DelayedExecution()
    {
        if (thread != null)
        {
            return;
        }

        // Set before the thread starts, so a Terminate that comes first is not overwritten.
        Alive = true;
        thread = new Thread(() =>
        {
            while (Alive)
            {
                lock (LOCK)
                {
                    if (actions.Count > 0)
                    {
                        action = actions.Dequeue();
                    }
                }

                if (action != null)
                {
                    // Runs outside the lock so Available and Enqueue are not blocked for the
                    // length of the action. An action that throws is logged and the thread goes on.
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    lock (LOCK)
                    {
                        action = null;
                    }
                }

                Thread.Sleep(1);
            }

            DisposeInternal();
        });
        thread.Start();
    }

    public void Dispose()
    {
        Alive = false;
    }

    public void Terminate()
    {
        Alive = false;
    }

    /// <summary>
    /// Clears state only; a later Enqueue makes a new queue and starts a fresh thread.
    /// </summary>
    private void DisposeInternal()
    {
        lock (LOCK)
        {
            Alive = false;
            actions = null;
            action = null;
            thread = null;
        }
    }
}
