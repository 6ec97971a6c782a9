/*
 * Reads one level element's attributes into public fields, each with its own default when the
 * attribute is absent, and collects its defender children into generalDefenders. TroopConfig
 * chooses among these entries by level and nation.
 */
using System.Collections.Generic;

/// <summary>
/// &lt;level n="2" nation="..."&gt; of a troop: its numbers at that level. A level with a nation
/// applies to that nation only and overrides the level without one.
/// </summary>
public class TroopLevelConfig
{
	public int level;
	public TagEnum nation;
	public string displayName;
	public int health;
	public float damage;
	public float attackSpeed;
	public float attackRadius;
	public bool meleeRange;
	public bool hybrid;
	public int queueCost;
	public double buildTime;
	public int buildCostAmount;
	public TagEnum buildCostType;
	public int upgradeXP;
	public TagEnum damageBonusTarget;
	public float damageBonusModifier;
	public int flatDamageBonus;
	public int strafingRuns;
	public int bombingRuns;
	public float minHeight;
	public float firstDeploy;
	public float deployCooldown;
	public TagEnum deployedUnit;
	public int deployedUnitLevel;
	public int unitsPerUse;
	public List<GeneralDefenderData> generalDefenders = new List<GeneralDefenderData>();

	public TroopLevelConfig(BXmlNode node)
	{
		// A level element without n counts as level 1.
		level = EntityConfig.ReadInt(node, "n", 1);
		nation = EntityConfig.ReadTag(node, "nation");
		// The null default tells TroopConfig.GetDisplayName to fall back to the troop's own name.
		displayName = EntityConfig.ReadString(node, "displayName", null);
		health = EntityConfig.ReadInt(node, "health", 0);
		damage = EntityConfig.ReadFloat(node, "damage", 0f);
		attackSpeed = EntityConfig.ReadFloat(node, "attackSpeed", 0f);
		attackRadius = EntityConfig.ReadFloat(node, "attackRadius", 0f);
		meleeRange = EntityConfig.ReadBool(node, "meleeRange");
		hybrid = EntityConfig.ReadBool(node, "hybrid");
		// queueCost, deployedUnitLevel and damageBonusModifier default to 1 rather than 0, so a
		// missing attribute leaves a cost of one, level one, and an unchanged multiplier.
		queueCost = EntityConfig.ReadInt(node, "queueCost", 1);
		// The value is read as a float and widened to double.
		buildTime = EntityConfig.ReadFloat(node, "buildTime", 0f);
		buildCostAmount = EntityConfig.ReadInt(node, "buildCostAmount", 0);
		buildCostType = EntityConfig.ReadTag(node, "buildCostType");
		upgradeXP = EntityConfig.ReadInt(node, "upgradeXP", 0);
		// A missing attribute is set to none here instead of taking whatever ReadTag gives; the
		// other tag fields go straight through ReadTag.
		damageBonusTarget = node.GetAttribute("damageBonusTarget") == null ? TagEnum.none : EntityConfig.ReadTag(node, "damageBonusTarget");
		damageBonusModifier = EntityConfig.ReadFloat(node, "damageBonusModifier", 1f);
		flatDamageBonus = EntityConfig.ReadInt(node, "flatDamageBonus", 0);
		strafingRuns = EntityConfig.ReadInt(node, "strafingRuns", 0);
		bombingRuns = EntityConfig.ReadInt(node, "bombingRuns", 0);
		minHeight = EntityConfig.ReadFloat(node, "minHeight", 0f);
		firstDeploy = EntityConfig.ReadFloat(node, "firstDeploy", 0f);
		deployCooldown = EntityConfig.ReadFloat(node, "deployCooldown", 0f);
		deployedUnit = EntityConfig.ReadTag(node, "deployedUnit");
		deployedUnitLevel = EntityConfig.ReadInt(node, "deployedUnitLevel", 1);
		unitsPerUse = EntityConfig.ReadInt(node, "unitsPerUse", 0);
		foreach (BXmlNode defender in node.FindChildren("defender"))
		{
			generalDefenders.Add(new GeneralDefenderData(defender));
		}
	}
}
