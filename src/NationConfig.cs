/*
 * Reads the nations section into a static map keyed by nation tag, rebuilt on each Init. Get
 * returns null for an unknown tag, and GetUniqueDefender returns TagEnum.NULL.
 */
using System.Collections.Generic;

/// <summary>
/// &lt;nation id displayName uniqueDefender/&gt;.
/// </summary>
public class NationConfig
{
	private static Dictionary<TagEnum, NationConfig> s_configs = new Dictionary<TagEnum, NationConfig>();

	public TagEnum id;
	public string displayName;
	public TagEnum uniqueDefender;

	public NationConfig(BXmlNode node)
	{
		id = EntityConfig.ReadTag(node, "id");
		// Falls back to the raw id attribute, which GetDisplayName then localises; LocMgr gives
		// the id back when it has no text.
		displayName = EntityConfig.ReadString(node, "displayName", node.GetAttribute("id"));
		uniqueDefender = EntityConfig.ReadTag(node, "uniqueDefender");
	}

	public static void Init(BXmlNode root)
	{
		// Cleared first, so a re-Init with no nations section leaves the map empty.
		s_configs.Clear();
		BXmlNode section = root.FindChild("nations");
		if (section == null)
		{
			return;
		}
		foreach (BXmlNode node in section.FindChildren("nation"))
		{
			NationConfig config = new NationConfig(node);
			// When two entries share an id, the later one replaces the earlier.
			s_configs[config.id] = config;
		}
	}

	public static NationConfig Get(TagEnum nation)
	{
		NationConfig config;
		s_configs.TryGetValue(nation, out config);
		return config;
	}

	public static TagEnum GetUniqueDefender(TagEnum nation)
	{
		NationConfig config = Get(nation);
		return config == null ? TagEnum.NULL : config.uniqueDefender;
	}

	public string GetDisplayName()
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(displayName);
	}
}
