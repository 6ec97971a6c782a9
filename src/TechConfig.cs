using System.Collections.Generic;

/// <summary>
/// &lt;tech id displayName description&gt; with &lt;delta&gt; children: the stat changes researching it
/// gives, reapplied on every world load (not saved in the player model).
/// </summary>
public class TechConfig
{
	public string id;
	public string displayName;
	public string description;
	public List<DeltaConfig> nonPersistentDeltas = new List<DeltaConfig>();

	public TechConfig(BXmlNode node)
	{
		id = node.GetAttribute("id");
		displayName = EntityConfig.ReadString(node, "displayName", id);
		description = EntityConfig.ReadString(node, "description", string.Empty);
		foreach (BXmlNode delta in node.FindChildren("delta"))
		{
			nonPersistentDeltas.Add(new DeltaConfig(delta));
		}
	}

	/// <summary>
	/// Reads the techs GameConfig holds; null for an unknown id.
	/// </summary>
	public static TechConfig Get(string techId)
	{
		TechConfig config;
		Main.gameConfig.techs.TryGetValue(techId, out config);
		return config;
	}

	public string GetName()
	{
		return id;
	}

	public string GetDisplayName()
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(displayName);
	}

	/// <summary>
	/// The localized description with the deltas' amounts in its {0}, {1}... slots.
	/// </summary>
	public string GetFormattedDescriptionText()
	{
		object[] amounts = new object[nonPersistentDeltas.Count];
		for (int i = 0; i < amounts.Length; i++)
		{
			amounts[i] = nonPersistentDeltas[i].GetAmount();
		}
		return string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(description), amounts);
	}
}
