// Stand-in for the Unity player loop (Unity engine): keeps the live objects and runs frames.
//
// Engine.RunFrame(deltaTime) runs one frame: game time advances by deltaTime (times Time.timeScale),
// never by the wall clock; then Start for new behaviours, the fixed steps due (FixedUpdate every
// Time.fixedDeltaTime of game time), Update, coroutines, animations, LateUpdate, and the deferred Destroy calls.
// Engine.SendApplicationPause(bool) / Engine.SendApplicationQuit() send OnApplicationPause / OnApplicationQuit
// to every active behaviour. Application.Quit() only sets Engine.quitRequested.
// Engine.Reset() drops every object, coroutine and pending destroy (no messages sent) and sets time back to zero.
// Exceptions thrown by messages and coroutines are logged like Unity does; set Engine.rethrowExceptions to let them through.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Keeps static lists of live objects, behaviours awaiting Start, running coroutines and
	/// pending destroys. GameObject and Behaviour call its lifecycle hooks when they change.
	/// Messages are looked up by reflection and cached per type, name and argument count, including
	/// misses.
	/// </summary>
	public static class Engine
	{
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_startPending = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new Dictionary<(Type, string, int), MethodInfo>();
		internal static bool s_inFixedStep;
		internal static bool s_buildingAsset;

		public static bool rethrowExceptions;
		public static bool quitRequested;

		public static void RunFrame(float deltaTime = 1f / 30f)
		{
			Time.Advance(deltaTime);
			RunStarts();
			s_inFixedStep = true;
			try
			{
				while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
				{
					Time.s_fixedTime += Time.fixedDeltaTime;
					SendToEnabled("FixedUpdate");
				}
			}
			finally
			{
				s_inFixedStep = false;
			}
			SendToEnabled("Update");
			RunCoroutines();
			foreach (Component c in LiveComponents())
			{
				if (c is Animation animation)
				{
					animation.Tick(Time.deltaTime);
				}
			}
			SendToEnabled("LateUpdate");
			RunDestroys();
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in ActiveBehaviours())
			{
				Send(mb, "OnApplicationPause", paused);
			}
		}

		public static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in ActiveBehaviours())
			{
				Send(mb, "OnApplicationQuit");
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in s_objects)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components)
				{
					c.m_destroyed = true;
				}
			}
			foreach (Coroutine c in s_coroutines)
			{
				c.Stop();
			}
			s_objects.Clear();
			s_startPending.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			s_inFixedStep = false;
			quitRequested = false;
			Time.Reset();
			Random.Reset();
			Resources.Reset();
		}

		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
		}

		internal static GameObject[] LiveObjects()
		{
			return s_objects.ToArray();
		}

		internal static IEnumerable<Component> LiveComponents()
		{
			foreach (GameObject go in LiveObjects())
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (!c.m_destroyed)
					{
						yield return c;
					}
				}
			}
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in LiveComponents())
			{
				if (c is MonoBehaviour mb && mb.m_isEnabled)
				{
					list.Add(mb);
				}
			}
			return list;
		}

		static void SendToEnabled(string message)
		{
			foreach (MonoBehaviour mb in ActiveBehaviours())
			{
				if (mb.m_started && mb.m_isEnabled && !mb.m_destroyed)
				{
					Send(mb, message);
				}
			}
		}

		static void RunStarts()
		{
			MonoBehaviour[] pending = s_startPending.ToArray();
			s_startPending.Clear();
			foreach (MonoBehaviour mb in pending)
			{
				if (mb.m_started || !mb.m_isEnabled || mb.m_destroyed)
				{
					continue;
				}
				mb.m_started = true;
				object result = Send(mb, "Start");
				if (result is System.Collections.IEnumerator routine)
				{
					mb.StartCoroutine(routine);
				}
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && c.IsDue())
				{
					c.Step();
				}
			}
			// A coroutine waiting on another one that ended in this pass resumes in the same frame.
			bool resumed = true;
			while (resumed)
			{
				resumed = false;
				foreach (Coroutine c in s_coroutines.ToArray())
				{
					if (!c.m_done && c.m_waitFor != null && c.m_waitFor.m_done)
					{
						c.Step();
						resumed = true;
					}
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StartCoroutine(Coroutine coroutine)
		{
			s_coroutines.Add(coroutine);
			coroutine.Step();
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines)
			{
				if (c.m_owner == (object)owner)
				{
					c.Stop();
				}
			}
		}

		// Lifecycle of behaviours -------------------------------------------------------------

		internal static void OnComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
			{
				Activate(mb);
			}
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Send(mb, "Awake");
			}
			if (mb.m_enabled && !mb.m_isEnabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_isEnabled = true;
				Send(mb, "OnEnable");
				if (!mb.m_started)
				{
					s_startPending.Add(mb);
				}
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_isEnabled)
			{
				mb.m_isEnabled = false;
				Send(mb, "OnDisable");
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				if (mb.m_enabled)
				{
					Activate(mb);
				}
				else
				{
					Deactivate(mb);
				}
			}
		}

		/// <summary>Called when an object became active or inactive in the hierarchy: wakes/enables or disables the behaviours below it that follow it.</summary>
		internal static void OnHierarchyActiveChanged(GameObject go, bool nowActive)
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			CollectFollowing(go, behaviours);
			foreach (MonoBehaviour mb in behaviours)
			{
				if (mb.m_destroyed)
				{
					continue;
				}
				if (nowActive)
				{
					if (mb.gameObject.activeInHierarchy)
					{
						Activate(mb);
					}
				}
				else
				{
					Deactivate(mb);
					StopCoroutines(mb);
				}
			}
		}

		static void CollectFollowing(GameObject go, List<MonoBehaviour> into)
		{
			foreach (Component c in go.m_components)
			{
				if (c is MonoBehaviour mb)
				{
					into.Add(mb);
				}
			}
			foreach (Transform child in go.transform.m_children)
			{
				if (child.gameObject.m_activeSelf)
				{
					CollectFollowing(child.gameObject, into);
				}
			}
		}

		// Destroy ------------------------------------------------------------------------------

		internal static void ScheduleDestroy(Object obj)
		{
			if (obj != null)
			{
				s_pendingDestroy.Add(obj);
			}
		}

		static void RunDestroys()
		{
			List<Object> due = new List<Object>(s_pendingDestroy);
			s_pendingDestroy.Clear();
			foreach (Object obj in due)
			{
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				List<GameObject> all = new List<GameObject>();
				CollectHierarchy(go, all);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_components.ToArray())
					{
						if (c is MonoBehaviour mb)
						{
							DestroyBehaviour(mb);
						}
						c.m_destroyed = true;
					}
				}
				go.transform.DetachFromParent();
				foreach (GameObject g in all)
				{
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component component)
			{
				if (component is MonoBehaviour mb)
				{
					DestroyBehaviour(mb);
				}
				component.m_destroyed = true;
				component.gameObject.m_components.Remove(component);
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.m_destroyed)
			{
				return;
			}
			Deactivate(mb);
			StopCoroutines(mb);
			if (mb.m_awoken)
			{
				Send(mb, "OnDestroy");
			}
			mb.m_destroyed = true;
		}

		static void CollectHierarchy(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				CollectHierarchy(child.gameObject, into);
			}
		}

		// Messages -----------------------------------------------------------------------------

		/// <summary>Finds a message method by name and parameter count on the type or its bases, private ones too (as Unity does).</summary>
		internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
		{
			(Type, string, int) key = (type, name, parameterCount);
			MethodInfo found;
			if (s_messages.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == parameterCount)
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			s_messages[key] = found;
			return found;
		}

		static object Send(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo method = FindMessage(mb.GetType(), message, args.Length);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(mb, args.Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			if (rethrowExceptions)
			{
				ExceptionDispatchInfo.Capture(e).Throw();
			}
			Debug.LogException(e);
		}
	}
}
