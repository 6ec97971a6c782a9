using System;
using UnityEngine;

public class UpdateDelegateComponent : MonoBehaviour
{
	/// <summary>
	/// Forwards Unity's frame callbacks to whatever was assigned, and skips the call when nothing
	/// is assigned.
	/// </summary>
	private void Update()
	{
		if (this.Updated != null)
		{
			this.Updated((double) Time.deltaTime);
		}
	}

	private void FixedUpdate()
	{
		if (this.FixedUpdated != null)
		{
			this.FixedUpdated((double) Time.fixedDeltaTime);
		}
	}

	public Action<double> Updated;

	public Action<double> FixedUpdated;
}
