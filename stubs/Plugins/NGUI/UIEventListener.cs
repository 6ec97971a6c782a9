// Stand-in for NGUI's UIEventListener: one listener component per GameObject holding the
// delegates that NGUI's input camera calls. Nothing sends input here; a caller (a test) clicks
// the object by calling OnClick(), which fires onClick with the object, as NGUI does.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	/// <summary>
	/// Returns the object's listener, adding one on first use.
	/// </summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
		{
			listener = go.AddComponent<UIEventListener>();
		}
		return listener;
	}
}
