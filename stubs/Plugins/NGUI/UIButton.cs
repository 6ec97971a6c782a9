// Stand-in for NGUI's UIButton: keeps the sprite names for its normal, hover and pressed states.
// With no pointer there is no hover or press, so the button is always in its normal state and
// its sprite (the UISprite on the same object) shows normalSprite.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public string hoverSprite;
	public string pressedSprite;

	private string m_normalSprite;

	public string normalSprite
	{
		get
		{
			return m_normalSprite;
		}
		set
		{
			m_normalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = value;
			}
		}
	}
}
