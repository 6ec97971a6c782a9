/// <summary>
/// &lt;ninjaCampHelper amount="3" duration="3600" description="..."/&gt;: troops granted per
/// cooldown of duration seconds.
/// </summary>
public class NinjaCampHelperConfig
{
	public int amount;
	public float duration;
	public string description;

	public NinjaCampHelperConfig(BXmlNode node)
	{
		amount = EntityConfig.ReadInt(node, "amount", 0);
		duration = EntityConfig.ReadFloat(node, "duration", 0f);
		description = EntityConfig.ReadString(node, "description", string.Empty);
	}
}
