using System.Collections.Generic;

/// <summary>
/// &lt;coalitionHelper&gt; with one &lt;level n&gt; per coalition level, each holding the troops it
/// grants and the boost effects it gives.
/// </summary>
public class CoalitionHelperConfig
{
	private Dictionary<int, List<CoalitionTroopConfig>> m_troops = new Dictionary<int, List<CoalitionTroopConfig>>();
	private Dictionary<int, List<BoostEffectConfig>> m_effects = new Dictionary<int, List<BoostEffectConfig>>();

	public CoalitionHelperConfig(BXmlNode node)
	{
		foreach (BXmlNode level in node.FindChildren("level"))
		{
			int n = EntityConfig.ReadInt(level, "n", 0);
			List<CoalitionTroopConfig> troops = new List<CoalitionTroopConfig>();
			foreach (BXmlNode troop in level.FindChildren("troop"))
			{
				troops.Add(new CoalitionTroopConfig(troop));
			}
			List<BoostEffectConfig> effects = new List<BoostEffectConfig>();
			foreach (BXmlNode effect in level.FindChildren("effect"))
			{
				effects.Add(new BoostEffectConfig(effect));
			}
			m_troops[n] = troops;
			m_effects[n] = effects;
		}
	}

	/// <summary>
	/// An unknown level gives an empty list.
	/// </summary>
	public List<CoalitionTroopConfig> GetCoalitionTroops(int level)
	{
		List<CoalitionTroopConfig> troops;
		return m_troops.TryGetValue(level, out troops) ? troops : new List<CoalitionTroopConfig>();
	}

	public List<BoostEffectConfig> GetEffects(int level)
	{
		List<BoostEffectConfig> effects;
		return m_effects.TryGetValue(level, out effects) ? effects : new List<BoostEffectConfig>();
	}
}
