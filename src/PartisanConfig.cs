using System.Collections.Generic;

/// <summary>
/// One &lt;partisan type level nation amount&gt; entry, with optional &lt;unique id amount/&gt;
/// children giving the count per resolved unique defender type.
/// </summary>
public class PartisanConfig
{
	public static FuzzingCoefficients partisanCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 2463534242u,
		xor2 = 1013904223u
	};

	public TagEnum type;
	public int level;
	public TagEnum nation;
	public int amount;
	public Dictionary<TagEnum, FuzzedInt> uniqueDefenderAmounts;

	public PartisanConfig(BXmlNode node)
	{
		type = EntityConfig.ReadTag(node, "type");
		level = EntityConfig.ReadInt(node, "level", 0);
		nation = EntityConfig.ReadTag(node, "nation");
		amount = EntityConfig.ReadInt(node, "amount", 0);
		uniqueDefenderAmounts = EntityConfig.ReadFuzzedAmounts(node, "unique", ref partisanCoefficients);
	}
}
