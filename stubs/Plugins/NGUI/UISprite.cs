// Stand-in for NGUI's UISprite: an atlas sprite widget that keeps the name of the sprite it shows.
using UnityEngine;

public class UISprite : UIWidget
{
	public string spriteName;

	/// <summary>
	/// The game names sprites by the id its XML configs use, which is the sprite's name in the
	/// atlas. There is no atlas here, so no sprite has a size to snap to and makePixelPerfect
	/// changes nothing.
	/// </summary>
	public void SetUISpriteNameUsingXmlId(string xmlId, bool makePixelPerfect = true)
	{
		spriteName = xmlId;
	}
}
