/// <summary>
/// &lt;troop type level amount/&gt; of one coalition level.
/// </summary>
public class CoalitionTroopConfig
{
	public TagEnum type;
	public int level;
	public int amount;

	public CoalitionTroopConfig(BXmlNode node)
	{
		type = EntityConfig.ReadTag(node, "type");
		level = EntityConfig.ReadInt(node, "level", 1);
		amount = EntityConfig.ReadInt(node, "amount", 0);
	}
}
