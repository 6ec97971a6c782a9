// Stand-in for 2D Toolkit's tk2dSprite: a world-space sprite that keeps the tint colour set on it.
// Nothing is drawn.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public Color color = Color.white;
}
