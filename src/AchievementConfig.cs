using System.Collections.Generic;

/// <summary>
/// &lt;achievement name title displayTitle lifetimeStat streak tempCounter permanentCounter&gt; with
/// &lt;tier&gt; children in order. A streak achievement counts its temp counter; the others count
/// their lifetime stat.
/// </summary>
public class AchievementConfig
{
	public string name;
	public string title;
	public string displayTitle;
	public bool isStreak;
	public TagEnum lifetimeStat;
	public TagEnum tempCounter;
	public TagEnum permanentCounter;
	public List<AchievementTierConfig> tiers = new List<AchievementTierConfig>();

	public AchievementConfig(BXmlNode node)
	{
		name = EntityConfig.ReadString(node, "name", string.Empty);
		title = EntityConfig.ReadString(node, "title", name);
		displayTitle = EntityConfig.ReadString(node, "displayTitle", title);
		isStreak = EntityConfig.ReadBool(node, "streak");
		lifetimeStat = EntityConfig.ReadTag(node, "lifetimeStat");
		tempCounter = EntityConfig.ReadTag(node, "tempCounter");
		permanentCounter = EntityConfig.ReadTag(node, "permanentCounter");
		foreach (BXmlNode tier in node.FindChildren("tier"))
		{
			tiers.Add(new AchievementTierConfig(tier));
		}
	}
}
