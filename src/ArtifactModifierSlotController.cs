using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One modifier row of an artifact; its level-up effect plays over the row. A soft reset stops
/// every row's effect.
/// </summary>
public class ArtifactModifierSlotController : MonoBehaviour
{
	public GameObject levelUpEffect;

	private static readonly List<ArtifactModifierSlotController> s_slots = new List<ArtifactModifierSlotController>();

	private void Awake()
	{
		s_slots.Add(this);
	}

	private void OnDestroy()
	{
		s_slots.Remove(this);
	}

	public static void OnSoftReset()
	{
		s_slots.RemoveAll(s => s == null);
		foreach (ArtifactModifierSlotController slot in s_slots)
		{
			if (slot.levelUpEffect != null)
			{
				slot.levelUpEffect.SetActive(false);
			}
		}
	}
}
