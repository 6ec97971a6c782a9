/// <summary>
/// &lt;nextHelper tagOverride="..."/&gt;: entities sharing the override cycle together.
/// </summary>
public class NextHelperConfig
{
	public TagEnum tagOverride;

	public NextHelperConfig(BXmlNode node)
	{
		tagOverride = EntityConfig.ReadTag(node, "tagOverride");
	}
}
