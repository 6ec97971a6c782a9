/*
 * Collects the partisan entries of a partisanHelper node, in document order, along with its spawn
 * settings. Each setting takes a default when its attribute is absent.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// &lt;partisanHelper&gt; with its &lt;partisan&gt; entries and the rules for spawning them.
/// </summary>
public class PartisanHelperConfig
{
	public List<PartisanConfig> partisans = new List<PartisanConfig>();
	public int numRandomDefenders;
	public TagEnum defenderSource;
	public bool useUnspawnedDefenders;
	public bool useGeneralDefenderTitle;
	public float startingDamagePercent;

	public PartisanHelperConfig(BXmlNode node)
	{
		foreach (BXmlNode partisan in node.FindChildren("partisan"))
		{
			partisans.Add(new PartisanConfig(partisan));
		}
		// Defaults to 0 when the attribute is absent.
		numRandomDefenders = EntityConfig.ReadInt(node, "numRandomDefenders", 0);
		defenderSource = EntityConfig.ReadTag(node, "defenderSource");
		useUnspawnedDefenders = EntityConfig.ReadBool(node, "useUnspawnedDefenders");
		useGeneralDefenderTitle = EntityConfig.ReadBool(node, "useGeneralDefenderTitle");
		// A negative percent means no last stand.
		startingDamagePercent = EntityConfig.ReadFloat(node, "startingDamagePercent", -1f);
	}

	public PartisanConfig GetRandomDefender()
	{
		// Random.Range with int bounds excludes the upper bound, so with three entries the index
		// is 0, 1 or 2. At least one partisan entry is needed.
		return partisans[Random.Range(0, partisans.Count)];
	}
}
