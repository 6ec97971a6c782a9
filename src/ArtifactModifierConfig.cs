/// <summary>
/// &lt;artifactModifier id stat displayName prefix suffix/&gt;: the stat a modifier adds to its
/// owner while the artifact is on show, and how its amount is written ("+5%").
/// </summary>
public class ArtifactModifierConfig
{
	public string id;
	public TagEnum stat;
	public string displayName;
	public string prefix;
	public string suffix;

	public ArtifactModifierConfig(BXmlNode node)
	{
		id = EntityConfig.ReadString(node, "id", string.Empty);
		stat = EntityConfig.ReadTag(node, "stat");
		displayName = EntityConfig.ReadString(node, "displayName", id);
		prefix = EntityConfig.ReadString(node, "prefix", string.Empty);
		suffix = EntityConfig.ReadString(node, "suffix", string.Empty);
	}

	public string GetDisplayName()
	{
		return LocMgr.instance.Get(displayName);
	}

	public string GetPrefix()
	{
		return prefix;
	}

	public string GetSuffix()
	{
		return suffix;
	}
}
