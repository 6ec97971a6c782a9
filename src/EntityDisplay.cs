using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What an entity shows: its art set, its primary and secondary animation state, its visibility
/// and fade. Fades advance in RenderTick and call their callback once, when they end.
/// </summary>
public class EntityDisplay
{
	private const float DEFAULT_FADE_SECONDS = 1f;
	private const float WARP_IN_SECONDS = 0.5f;

	private EntityController m_ec;
	public string artset;
	public string state = string.Empty;
	public string secondaryState = string.Empty;
	public bool visible = true;
	public bool outerLayerVisible = true;
	public float alpha = 1f;
	public float scale = 1f;
	public List<string> garrisonArt = new List<string>();
	private float m_fadeFrom;
	private float m_fadeTo;
	private float m_fadeDuration;
	private float m_fadeElapsed;
	private bool m_fading;
	private bool m_warping;
	private Action m_onFadeDone;

	public EntityDisplay(EntityController ec)
	{
		m_ec = ec;
	}

	public void ChangeState(string newState)
	{
		state = newState;
	}

	/// <summary>
	/// Only the states the entity's config lists exist.
	/// </summary>
	public bool HasSecondaryState(string stateName)
	{
		return !string.IsNullOrEmpty(stateName) && m_ec.c != null && m_ec.c.states.Contains(stateName);
	}

	public void ChangeSecondaryState(string stateName)
	{
		secondaryState = stateName;
	}

	/// <summary>
	/// "secondary" clears the secondary state, anything else the primary one.
	/// </summary>
	public void RemoveCurrentState(string layer)
	{
		if (layer == "secondary")
		{
			secondaryState = string.Empty;
		}
		else
		{
			state = string.Empty;
		}
	}

	public void Hide()
	{
		visible = false;
		m_fading = false;
	}

	public void Show()
	{
		visible = true;
		alpha = 1f;
	}

	public void FadeIn()
	{
		FadeIn(null, DEFAULT_FADE_SECONDS);
	}

	public void FadeIn(Action onDone, float duration)
	{
		visible = true;
		StartFade(0f, 1f, duration, onDone);
	}

	/// <summary>
	/// A fade-out already running is left as it is, so calling this every tick ends it once.
	/// </summary>
	public void FadeOut(Action onDone)
	{
		if (m_fading && m_fadeTo == 0f)
		{
			return;
		}
		StartFade(alpha, 0f, DEFAULT_FADE_SECONDS, onDone);
	}

	public void DoWarpInTween()
	{
		visible = true;
		m_warping = true;
		scale = 0f;
		StartFade(0f, 1f, WARP_IN_SECONDS, null);
	}

	private void StartFade(float from, float to, float duration, Action onDone)
	{
		m_fadeFrom = from;
		m_fadeTo = to;
		m_fadeDuration = Mathf.Max(duration, 0f);
		m_fadeElapsed = 0f;
		m_onFadeDone = onDone;
		alpha = from;
		m_fading = true;
	}

	public bool IsFading()
	{
		return m_fading;
	}

	public void RenderTick(float deltaTime)
	{
		if (!m_fading)
		{
			return;
		}
		m_fadeElapsed += deltaTime;
		float t = (m_fadeDuration <= 0f) ? 1f : Mathf.Clamp01(m_fadeElapsed / m_fadeDuration);
		alpha = Mathf.Lerp(m_fadeFrom, m_fadeTo, t);
		if (m_warping)
		{
			scale = t;
		}
		if (t >= 1f)
		{
			m_fading = false;
			m_warping = false;
			if (m_fadeTo == 0f)
			{
				visible = false;
			}
			Action onDone = m_onFadeDone;
			m_onFadeDone = null;
			if (onDone != null)
			{
				onDone();
			}
		}
	}
}
