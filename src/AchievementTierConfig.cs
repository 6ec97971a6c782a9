/*
 * Reads one achievement tier from its config node; a missing number or amount stays 0 and missing
 * strings stay empty.
 */
using System.Collections.Generic;

/// <summary>
/// &lt;tier number amount achievementId description&gt; with &lt;delta&gt; reward children.
/// </summary>
public class AchievementTierConfig
{
	public int number;
	public int amount;
	public string achievementId;
	public string descriptionID;
	public List<DeltaConfig> persistentPlayerDeltas;

	public AchievementTierConfig(BXmlNode node)
	{
		number = EntityConfig.ReadInt(node, "number", 0);
		amount = EntityConfig.ReadInt(node, "amount", 0);
		achievementId = EntityConfig.ReadString(node, "achievementId", string.Empty);
		// The text id is read from the attribute named description.
		descriptionID = EntityConfig.ReadString(node, "description", string.Empty);
		persistentPlayerDeltas = DeltaConfig.ReadAll(node);
	}
}
