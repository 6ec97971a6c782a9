/*
 * Passes Unity's frame and fixed-step calls, with their time steps as doubles, to whichever Action
 * fields are set.
 */
using System;
using UnityEngine;

public class UpdateDelegateComponent : MonoBehaviour
{
	private void Update()
	{
		if (this.Updated != null)
		{
			this.Updated(Time.deltaTime);
		}
	}

	private void FixedUpdate()
	{
		if (this.FixedUpdated != null)
		{
			this.FixedUpdated(Time.fixedDeltaTime);
		}
	}

	public Action<double> Updated;

	public Action<double> FixedUpdated;
}
