// Stand-in for NGUI's TweenAlpha: while enabled it fades the alpha of the widget on its object
// from `from` to `to` over `duration` seconds of real time (after `delay`), once, then disables
// itself, as an NGUI tween with the Once style does.
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
	public float from = 1f;
	public float to = 1f;
	public float duration = 1f;
	public float delay = 0f;

	private float m_factor = 0f;
	private bool m_started = false;
	private float m_startTime = 0f;
	private UIWidget m_widget;

	private UIWidget Widget
	{
		get
		{
			if (m_widget == null)
			{
				m_widget = GetComponent<UIWidget>();
			}
			return m_widget;
		}
	}

	/// <summary>
	/// Puts the alpha back to `from` and makes the next run start over, delay included.
	/// </summary>
	public void ResetToBeginning()
	{
		m_started = false;
		m_factor = 0f;
		Sample(m_factor);
	}

	private void Update()
	{
		float time = Time.realtimeSinceStartup;
		if (!m_started)
		{
			m_started = true;
			m_startTime = time + delay;
		}
		if (time < m_startTime)
		{
			return;
		}
		m_factor += (duration > 0f) ? Time.unscaledDeltaTime / duration : 1f;
		if (m_factor >= 1f)
		{
			m_factor = 1f;
			Sample(m_factor);
			enabled = false;
			return;
		}
		Sample(m_factor);
	}

	private void Sample(float factor)
	{
		if (Widget != null)
		{
			Widget.alpha = Mathf.Lerp(from, to, factor);
		}
	}
}
