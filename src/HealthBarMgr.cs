using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health bars over the damaged entities of the simulation: one shows while an entity is hurt and
/// alive, and goes away when it heals, dies or leaves.
/// </summary>
public class HealthBarMgr
{
	private static Dictionary<EntityController, GameObject> s_bars = new Dictionary<EntityController, GameObject>();

	public static void FixedUpdate()
	{
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			float max = ec.GetMaxHealth();
			if (max > 0f && ec.GetHealth() < max && !ec.IsDead())
			{
				GameObject bar;
				if (!s_bars.TryGetValue(ec, out bar))
				{
					bar = new GameObject("HealthBar");
					bar.transform.parent = ec.transform;
					s_bars[ec] = bar;
				}
				bar.transform.localScale = new Vector3(ec.GetHealth() / max, 1f, 1f);
			}
			else
			{
				HideHealthBar(ec);
			}
		}
	}

	public static void HideHealthBar(EntityController ec)
	{
		GameObject bar;
		if (s_bars.TryGetValue(ec, out bar))
		{
			s_bars.Remove(ec);
			if (bar != null)
			{
				Object.Destroy(bar);
			}
		}
	}
}
