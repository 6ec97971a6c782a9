/// <summary>
/// &lt;defender type amount level upgradedType upgradedAmount upgradedLevel/&gt;: an escort a general
/// brings on defense, and the one it brings instead once upgraded.
/// </summary>
public class GeneralDefenderData
{
	public TagEnum type;
	public int amount;
	public int level;
	public TagEnum upgradedType;
	public int upgradedAmount;
	public int upgradedLevel;

	public GeneralDefenderData(BXmlNode node)
	{
		type = EntityConfig.ReadTag(node, "type");
		amount = EntityConfig.ReadInt(node, "amount", 0);
		level = EntityConfig.ReadInt(node, "level", 1);
		upgradedType = EntityConfig.ReadTag(node, "upgradedType");
		upgradedAmount = EntityConfig.ReadInt(node, "upgradedAmount", 0);
		upgradedLevel = EntityConfig.ReadInt(node, "upgradedLevel", 1);
	}
}
