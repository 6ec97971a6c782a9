// Stand-in for NGUI's UIPanel: the component that groups and clips widgets. The game looks panels
// up and reads their view size; no panel here clips.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// A panel that does not clip sees the whole screen, in pixels (a pixel-perfect UI root).
	/// </summary>
	public Vector2 GetViewSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}
}
