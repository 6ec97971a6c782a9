/// <summary>
/// &lt;effect type amount isPercent shouldShow title sprite bonusStat/&gt; of a coalition level. The
/// boosted amount adds the player's bonusStat percentage to the base amount.
/// </summary>
public class BoostEffectConfig
{
	public string type;
	public int amount;
	public bool isPercent;
	public bool shouldShow;
	public string effectTitle;
	public string effectSpriteID;
	public TagEnum bonusStat;

	public BoostEffectConfig(BXmlNode node)
	{
		type = EntityConfig.ReadString(node, "type", string.Empty);
		amount = EntityConfig.ReadInt(node, "amount", 0);
		isPercent = EntityConfig.ReadBool(node, "isPercent");
		shouldShow = !"false".Equals(node.GetAttribute("shouldShow"));
		effectTitle = EntityConfig.ReadString(node, "title", string.Empty);
		effectSpriteID = EntityConfig.ReadString(node, "sprite", string.Empty);
		bonusStat = EntityConfig.ReadTag(node, "bonusStat");
	}

	/// <summary>
	/// Example: amount 20 with a bonus stat of 50 gives 30.
	/// </summary>
	public int GetCoalitionBoostedAmount(PlayerModel pm)
	{
		if (bonusStat == TagEnum.NULL || pm == null)
		{
			return amount;
		}
		return amount * (100 + pm.GetTotalStat(bonusStat)) / 100;
	}
}
