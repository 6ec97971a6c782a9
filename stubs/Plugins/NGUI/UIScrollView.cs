// Stand-in for NGUI's UIScrollView: the scrolled panel. Scrolling moves the panel's object;
// ResetPosition puts it back where it was when the view woke up.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	private Vector3 m_startPosition;

	private void Awake()
	{
		m_startPosition = transform.localPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = m_startPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
	}
}
