using System.Collections.Generic;

/// <summary>
/// &lt;delta tag amount/&gt;: an amount of one stat that a reward, tech or recipe adds.
/// </summary>
public class DeltaConfig
{
	public TagEnum tag;
	private int m_amount;

	public DeltaConfig(BXmlNode node)
	{
		tag = EntityConfig.ReadTag(node, "tag");
		m_amount = EntityConfig.ReadInt(node, "amount", 0);
	}

	public int GetAmount()
	{
		return m_amount;
	}

	/// <summary>
	/// Every &lt;delta&gt; child of node, in order.
	/// </summary>
	public static List<DeltaConfig> ReadAll(BXmlNode node)
	{
		List<DeltaConfig> deltas = new List<DeltaConfig>();
		foreach (BXmlNode child in node.FindChildren("delta"))
		{
			deltas.Add(new DeltaConfig(child));
		}
		return deltas;
	}
}
