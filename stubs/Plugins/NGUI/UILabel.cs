// Stand-in for NGUI's UILabel: a text widget that keeps the text and effect colour set on it.
using UnityEngine;

public class UILabel : UIWidget
{
	public string text = string.Empty;
	public Color effectColor = Color.black;
}
