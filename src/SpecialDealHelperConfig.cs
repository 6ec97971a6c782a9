using System.Collections.Generic;

/// <summary>
/// &lt;specialDealHelper ftue="..."&gt; of a package entity: target &lt;stat id amount/&gt;s, granted
/// &lt;troop id amount/&gt;s and &lt;spell id amount/&gt;s, and &lt;tech id/&gt;s to research.
/// Amounts are kept fuzzed.
/// </summary>
public class SpecialDealHelperConfig
{
	public static FuzzingCoefficients specialDealCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3735928559u,
		xor2 = 2654435761u
	};

	public Dictionary<TagEnum, FuzzedInt> stats;
	public Dictionary<TagEnum, FuzzedInt> troops;
	public Dictionary<TagEnum, FuzzedInt> spells;
	public List<string> techs = new List<string>();
	public string ftue;

	public SpecialDealHelperConfig(BXmlNode node)
	{
		stats = EntityConfig.ReadFuzzedAmounts(node, "stat", ref specialDealCoefficients);
		troops = EntityConfig.ReadFuzzedAmounts(node, "troop", ref specialDealCoefficients);
		spells = EntityConfig.ReadFuzzedAmounts(node, "spell", ref specialDealCoefficients);
		foreach (BXmlNode tech in node.FindChildren("tech"))
		{
			techs.Add(tech.GetAttribute("id"));
		}
		ftue = EntityConfig.ReadString(node, "ftue", string.Empty);
	}
}
