/// <summary>
/// &lt;treasurePassEvent id priority dataHash/&gt;: a treasure pass on offer; lower priority values are
/// offered first.
/// </summary>
public class TreasurePassEventConfig
{
	public string id;
	public int priority;
	public string dataHash;

	public TreasurePassEventConfig(BXmlNode node)
	{
		id = EntityConfig.ReadString(node, "id", string.Empty);
		priority = EntityConfig.ReadInt(node, "priority", 0);
		dataHash = EntityConfig.ReadString(node, "dataHash", string.Empty);
	}
}
