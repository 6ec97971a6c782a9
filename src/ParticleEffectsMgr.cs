using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays particle effects as GameObjects carrying ParticleInfo and removes each when its time is
/// up.
/// </summary>
public class ParticleEffectsMgr
{
	/// <summary>
	/// How long an effect plays; the effects have no clip of their own to give a length.
	/// </summary>
	private const float EFFECT_SECONDS = 1f;

	public static ParticleEffectsMgr instance;

	private List<ParticleInfo> m_particles = new List<ParticleInfo>();

	/// <summary>
	/// The effect's radius scales it; 0 keeps its own size.
	/// </summary>
	public GameObject Play(TagEnum effect, Vector3 screenPosition, int radius)
	{
		GameObject go = new GameObject(Tag.GetStringFromTag(effect));
		go.transform.position = screenPosition;
		if (radius > 0)
		{
			go.transform.localScale = Vector3.one * radius;
		}
		ParticleInfo info = go.AddComponent<ParticleInfo>();
		info.effect = effect;
		info.duration = EFFECT_SECONDS;
		m_particles.Add(info);
		return go;
	}

	/// <summary>
	/// Counts the effects down by a fixed step and destroys those whose time is up, calling their
	/// onFinish first.
	/// </summary>
	public void FixedUpdate()
	{
		for (int i = m_particles.Count - 1; i >= 0; i--)
		{
			ParticleInfo info = m_particles[i];
			if (info == null)
			{
				m_particles.RemoveAt(i);
				continue;
			}
			info.duration -= Time.fixedDeltaTime;
			if (info.duration <= 0f)
			{
				m_particles.RemoveAt(i);
				if (info.onFinish != null)
				{
					info.onFinish();
				}
				Object.Destroy(info.gameObject);
			}
		}
	}

	public void RemoveParticle(GameObject particle)
	{
		m_particles.RemoveAll(info => info == null || info.gameObject == particle);
	}

	public void ClearAllParticleSystems()
	{
		List<ParticleInfo> particles = new List<ParticleInfo>(m_particles);
		m_particles.Clear();
		foreach (ParticleInfo info in particles)
		{
			if (info != null)
			{
				Object.Destroy(info.gameObject);
			}
		}
	}
}
