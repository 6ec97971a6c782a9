using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread: Initialize puts the queue on its own
/// GameObject, whose Update runs everything queued so far.
/// </summary>
public class MainThreadQueue : MonoBehaviour
{
	private static readonly object s_lock = new object();
	private static List<Action> s_queued = new List<Action>();
	private static MainThreadQueue s_instance;

	public static void Initialize()
	{
		if (s_instance == null)
		{
			GameObject go = new GameObject("MainThreadQueue");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<MainThreadQueue>();
		}
	}

	public static void Enqueue(Action action)
	{
		lock (s_lock)
		{
			s_queued.Add(action);
		}
	}

	private void Update()
	{
		List<Action> actions;
		lock (s_lock)
		{
			if (s_queued.Count == 0)
			{
				return;
			}
			actions = s_queued;
			s_queued = new List<Action>();
		}
		foreach (Action action in actions)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				DBG.Log("MainThreadQueue action failed: " + e, DBG.LogSeverity.ERROR);
			}
		}
	}
}
