using System;
using System.Text;

/// <summary>
/// NGUI text markup: a colour opens with [RRGGBB] and closes with endMarkup; an icon of the text
/// font is its name in brackets, e.g. [trophy].
/// </summary>
public static class UIMarkup
{
	public static readonly string endMarkup = "[-]";
	public static readonly string bonusColor = "[7CFC00]";
	public static readonly string greenColor = "[00C800]";
	public static readonly string errorColor = "[FF3C3C]";
	public static readonly string captchaColor = "[FFD700]";
	public static readonly string xpIcon = "[xp]";

	public static string GetResourceTextIcon(TagEnum resource)
	{
		return "[" + Tag.GetStringFromTag(resource).ToLowerInvariant() + "]";
	}

	/// <summary>
	/// A duration as days, hours, minutes and seconds, e.g. 93784 s gives "1d 2h" or, with
	/// allUnits, "1d 2h 3m 4s". Zero units are left out; under a second gives "0s".
	/// </summary>
	public static string GetTimeString(double seconds, bool allUnits)
	{
		long total = (long)Math.Ceiling(Math.Max(0.0, seconds));
		long[] amounts = { total / 86400, total / 3600 % 24, total / 60 % 60, total % 60 };
		string[] units = { "d", "h", "m", "s" };
		StringBuilder sb = new StringBuilder();
		int shown = 0;
		for (int i = 0; i < amounts.Length && (allUnits || shown < 2); i++)
		{
			if (amounts[i] == 0)
			{
				// Below the largest unit shown, a zero unit ends the short form.
				if (shown > 0 && !allUnits)
				{
					break;
				}
				continue;
			}
			if (sb.Length > 0)
			{
				sb.Append(' ');
			}
			sb.Append(amounts[i]).Append(units[i]);
			shown++;
		}
		return (sb.Length > 0) ? sb.ToString() : "0s";
	}
}
