/// <summary>
/// &lt;troopZoneHelper size="5" weight="1" isAddingNoTroopZone="true" isVisibleObject="false"/&gt;.
/// </summary>
public class TroopZoneHelperConfig
{
	public float size;
	public int weight;
	public bool isAddingNoTroopZone;
	public bool isVisibleObject;

	/// <summary>
	/// A missing size or weight becomes 0, and the two flags come from ReadBool with no default
	/// passed.
	/// </summary>
	public TroopZoneHelperConfig(BXmlNode node)
	{
		size = EntityConfig.ReadFloat(node, "size", 0f);
		weight = EntityConfig.ReadInt(node, "weight", 0);
		isAddingNoTroopZone = EntityConfig.ReadBool(node, "isAddingNoTroopZone");
		isVisibleObject = EntityConfig.ReadBool(node, "isVisibleObject");
	}
}
