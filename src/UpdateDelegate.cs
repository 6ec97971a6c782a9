/*
 * Creates one GameObject whose component drives two static events, both raised from the fixed-step
 * callback with its time step; Updated fires before FixedUpdated.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class UpdateDelegate
{
	public delegate void ElapsedTimeDelegate(double deltaTime);

	public static void Start()
	{
		// Later calls do nothing while the object exists.
		if (updater == null)
		{
			updater = new GameObject("UpdateDelegate");
			UpdateDelegateComponent component = updater.AddComponent<UpdateDelegateComponent>();

			component.Updated = OnUpdate;
			component.FixedUpdated = OnFixedUpdate;
		}
	}
	
	private static void OnUpdate(double deltaTime)
	{
	}
	
	private static void OnFixedUpdate(double deltaTime)
	{
		UpdateDelegate.Updated.Invoke(deltaTime);
		UpdateDelegate.FixedUpdated.Invoke(deltaTime);
	}
	
	/// <summary>
	/// Empty initial handlers let Invoke run with no subscribers.
	/// </summary>
	public static event ElapsedTimeDelegate Updated = (double a) => { };
	
	public static event ElapsedTimeDelegate FixedUpdated = (double a) => { };

	private static GameObject updater;
}
