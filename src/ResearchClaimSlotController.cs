using System;
using UnityEngine;

/// <summary>
/// One stat row of the research claim window: its title, the previous level's value, the change
/// the research brings and an icon. A zero or empty change hides the change.
/// </summary>
public class ResearchClaimSlotController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel valueLabel;
	public UILabel deltaLabel;
	public UISprite iconSprite;

	/// <summary>
	/// The change is signed; a fraction shows one decimal, e.g. 0.5 gives "+0.5", -3 gives "-3".
	/// </summary>
	public void Init(string title, string value, double delta, string spriteName)
	{
		double magnitude = Math.Abs(delta);
		string amount = (magnitude % 1.0 == 0.0) ? NumericFormatter.ToDelimitedString(magnitude) : NumericFormatter.ToDelimitedString((float)magnitude, 1);
		Show(title, value, (delta == 0.0) ? string.Empty : ((delta > 0.0) ? "+" : "-") + amount, spriteName);
	}

	/// <summary>
	/// The change comes formatted without a sign; decrease says it went down.
	/// </summary>
	public void Init(string title, string value, string delta, string spriteName, bool decrease)
	{
		Show(title, value, string.IsNullOrEmpty(delta) ? string.Empty : (decrease ? "-" : "+") + delta, spriteName);
	}

	private void Show(string title, string value, string delta, string spriteName)
	{
		titleLabel.text = title;
		valueLabel.text = value;
		deltaLabel.gameObject.SetActive(delta.Length > 0);
		deltaLabel.text = UIMarkup.bonusColor + delta + UIMarkup.endMarkup;
		iconSprite.SetUISpriteNameUsingXmlId(spriteName);
	}
}
