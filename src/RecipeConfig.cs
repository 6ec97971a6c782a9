using System.Collections.Generic;

/// <summary>
/// &lt;recipe id&gt; with &lt;level n&gt; children listing the &lt;input tag amount/&gt; costs of that level.
/// </summary>
public class RecipeConfig
{
	private Dictionary<int, List<DeltaConfig>> m_inputs = new Dictionary<int, List<DeltaConfig>>();

	public RecipeConfig(BXmlNode node)
	{
		foreach (BXmlNode level in node.FindChildren("level"))
		{
			List<DeltaConfig> inputs = new List<DeltaConfig>();
			foreach (BXmlNode input in level.FindChildren("input"))
			{
				inputs.Add(new DeltaConfig(input));
			}
			m_inputs[EntityConfig.ReadInt(level, "n", 0)] = inputs;
		}
	}

	/// <summary>
	/// The costs of a level; empty for a level the recipe does not list.
	/// </summary>
	public List<DeltaConfig> GetInputs(int level)
	{
		List<DeltaConfig> inputs;
		return m_inputs.TryGetValue(level, out inputs) ? inputs : new List<DeltaConfig>();
	}
}
