using System;
using UnityEngine;

/// <summary>
/// Sits on an object with an Animation and reports the end of the animation's own clip (the one
/// it holds at Init): when that clip has played to its end and nothing else plays, the callback
/// runs. A clip stopped to play another one does not count as ended.
/// </summary>
public class UIAnimationController : MonoBehaviour
{
	private Animation m_animation;
	private string m_clipName;
	private Action m_onEnd;
	private bool m_wasPlaying;

	public void Init(Action onEnd)
	{
		m_animation = GetComponent<Animation>();
		m_clipName = (m_animation != null && m_animation.clip != null) ? m_animation.clip.name : null;
		m_onEnd = onEnd;
		m_wasPlaying = false;
	}

	private void LateUpdate()
	{
		if (m_clipName == null)
		{
			return;
		}
		bool playing = m_animation.IsPlaying(m_clipName);
		if (m_wasPlaying && !playing && !m_animation.isPlaying && m_onEnd != null)
		{
			m_wasPlaying = false;
			m_onEnd();
			return;
		}
		m_wasPlaying = playing;
	}
}
