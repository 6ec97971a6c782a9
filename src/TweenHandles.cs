/*
 * Exposes sprite and label alpha, local scale and world y of the attached object as plain
 * properties; the static strings hold the matching property names.
 */
using UnityEngine;

public class TweenHandles : MonoBehaviour
{
	public float alpha
	{
		set
		{
			// Without a tk2dSprite the setter does nothing.
			if (GetComponent(typeof(tk2dSprite)))
			{
				// Color is a struct, so the copy is changed and assigned back.
				Color c = GetComponent<tk2dSprite>().color;
				c.a = value;
				GetComponent<tk2dSprite>().color = c;
			}
		}
		
		get
		{
			return GetComponent<tk2dSprite>().color.a;
		}
	}
	
	public static string ALPHA_UILABEL = "alpha_UILabel";
	public float alpha_UILabel
	{
		set
		{
			GetComponent<UILabel>().alpha = value;
		}
		
		get
		{
			return GetComponent<UILabel>().alpha;
		}
	}

	public Vector3 scale
	{
		set
		{
			transform.localScale = value;
		}
		
		get
		{
			return transform.localScale;
		}
	}
	
	public static string Y = "y";	
	
	/// <summary>
	/// The world position's y, read and written.
	/// </summary>
	public float y
	{
		set
		{
			Vector3 pos = transform.position;
			pos.y = value;
			transform.position = pos;
		}
		
		get
		{
			return transform.position.y;
		}
	}

	private UISprite m_sprite;

	public static string ALPHA_UISPRITE = "alpha_UISprite";
	public float alpha_UISprite
	{
		set
		{
			// The UISprite lookup is cached on first use by either accessor.
			if (m_sprite == null)
			{
				m_sprite = GetComponent<UISprite>();
			}
			m_sprite.alpha = value;
		}
		
		get
		{
			if (m_sprite == null)
			{
				m_sprite = GetComponent<UISprite>();
			}
			return m_sprite.alpha;
		}
	}
}
