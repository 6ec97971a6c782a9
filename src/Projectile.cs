using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile flying in iso space from its start to its target at a fixed speed; on arrival it
/// calls its hit callback and goes away.
/// </summary>
public class Projectile : MonoBehaviour
{
	private const float SPEED = 20f;

	private static List<Projectile> s_active = new List<Projectile>();

	private Vector3 m_position;
	private Vector3 m_target;
	private Action m_onHit;

	public static Projectile Fire(TagEnum animation, Vector3 start, Vector3 target, Action onHit)
	{
		GameObject go = new GameObject(Tag.GetStringFromTag(animation));
		Projectile projectile = go.AddComponent<Projectile>();
		projectile.m_position = start;
		projectile.m_target = target;
		projectile.m_onHit = onHit;
		go.transform.position = IsoTransform.iso2Screen(start);
		s_active.Add(projectile);
		return projectile;
	}

	public void FixedUpdate()
	{
		Vector3 toTarget = m_target - m_position;
		float step = SPEED * Time.fixedDeltaTime;
		if (toTarget.magnitude <= step)
		{
			s_active.Remove(this);
			Destroy(gameObject);
			if (m_onHit != null)
			{
				m_onHit();
			}
			return;
		}
		m_position += toTarget.normalized * step;
		transform.position = IsoTransform.iso2Screen(m_position);
	}

	/// <summary>
	/// Removes every projectile in flight without hitting.
	/// </summary>
	public static void StopAllProjectiles()
	{
		foreach (Projectile projectile in s_active)
		{
			if (projectile != null)
			{
				Destroy(projectile.gameObject);
			}
		}
		s_active.Clear();
	}
}
