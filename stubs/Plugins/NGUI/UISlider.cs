// Stand-in for NGUI's UISlider: a progress bar whose value is clamped to 0..1 as in NGUI.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	private float m_value = 1f;

	public float value
	{
		get
		{
			return m_value;
		}
		set
		{
			m_value = Mathf.Clamp01(value);
		}
	}
}
