/// <summary>
/// &lt;effect type amount duration damageBonus speedBonus attackSpeedBonus markerType troopType/&gt;
/// of a spell level. Bonus fields are fractions (0.25 is 25%).
/// </summary>
public class SpellEffectConfig
{
	public string type;
	public int amount;
	public float duration;
	public float damageBonus;
	public float speedBonus;
	public float attackSpeedBonus;
	public TagEnum markerType;
	public TagEnum troopType;

	public SpellEffectConfig(BXmlNode node)
	{
		type = EntityConfig.ReadString(node, "type", string.Empty);
		amount = EntityConfig.ReadInt(node, "amount", 0);
		duration = EntityConfig.ReadFloat(node, "duration", 0f);
		damageBonus = EntityConfig.ReadFloat(node, "damageBonus", 0f);
		speedBonus = EntityConfig.ReadFloat(node, "speedBonus", 0f);
		attackSpeedBonus = EntityConfig.ReadFloat(node, "attackSpeedBonus", 0f);
		markerType = EntityConfig.ReadTag(node, "markerType");
		troopType = EntityConfig.ReadTag(node, "troopType");
	}
}
