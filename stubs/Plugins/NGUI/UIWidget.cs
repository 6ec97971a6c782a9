// Stand-in for NGUI's UIWidget: the base of the drawn UI elements (labels, sprites, textures),
// holding their tint colour and alpha. Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	/// <summary>
	/// The alpha channel of color, as in NGUI.
	/// </summary>
	public float alpha
	{
		get
		{
			return color.a;
		}
		set
		{
			Color c = color;
			c.a = value;
			color = c;
		}
	}
}
