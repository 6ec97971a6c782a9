/// <summary>
/// &lt;activationHelper resourceKey="OIL"/&gt;: the resource an activation fill is paid in.
/// </summary>
public class ActivationHelperConfig
{
	public TagEnum resourceKey;

	public ActivationHelperConfig(BXmlNode node)
	{
		resourceKey = EntityConfig.ReadTag(node, "resourceKey");
	}
}
