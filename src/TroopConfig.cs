/*
 * Loads troop definitions from the config root's troops section into a static table keyed by troop
 * id, and answers per-troop, per-level questions from it. Lookups go through Get and
 * GetLevelConfig. The getters return one field of the chosen level entry, or a zero or NULL
 * default when no entry is found. The bonus getters scale a base value by a percentage. HomeBonus
 * reads that percentage from the home player; BonusOf reads it from a given player model. Init
 * must run before any lookup, and calling it again discards every earlier config.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// &lt;troop id type displayName&gt; with &lt;tag id/&gt;s and &lt;level&gt;s. The *WithBonuses values
/// add the percentage the player holds in the stat the troop names for that bonus
/// (healthBonusStat, damageBonusStat, ...); deploy times are shortened by it instead.
/// </summary>
public class TroopConfig
{
	private static Dictionary<TagEnum, TroopConfig> s_configs = new Dictionary<TagEnum, TroopConfig>();

	public TagEnum id;
	public TagEnum type;
	public string displayName;
	public List<TagEnum> tags = new List<TagEnum>();
	public TagEnum healthBonusStat;
	public TagEnum damageBonusStat;
	public TagEnum attackSpeedBonusStat;
	public TagEnum rangeBonusStat;
	public TagEnum deployBonusStat;
	public TagEnum unitsPerUseBonusStat;
	public List<TroopLevelConfig> troopLevelConfigs = new List<TroopLevelConfig>();

	public TroopConfig(BXmlNode node)
	{
		id = EntityConfig.ReadTag(node, "id");
		type = EntityConfig.ReadTag(node, "type");
		// The fallback is the raw id attribute text, not the parsed tag, and it is used later as a
		// localisation key.
		displayName = EntityConfig.ReadString(node, "displayName", node.GetAttribute("id"));
		// Tags are kept in document order, and duplicates are not removed.
		foreach (BXmlNode tag in node.FindChildren("tag"))
		{
			tags.Add(EntityConfig.ReadTag(tag, "id"));
		}
		// HomeBonus and BonusOf treat a NULL stat as no bonus.
		healthBonusStat = EntityConfig.ReadTag(node, "healthBonusStat");
		damageBonusStat = EntityConfig.ReadTag(node, "damageBonusStat");
		attackSpeedBonusStat = EntityConfig.ReadTag(node, "attackSpeedBonusStat");
		rangeBonusStat = EntityConfig.ReadTag(node, "rangeBonusStat");
		deployBonusStat = EntityConfig.ReadTag(node, "deployBonusStat");
		unitsPerUseBonusStat = EntityConfig.ReadTag(node, "unitsPerUseBonusStat");
		foreach (BXmlNode level in node.FindChildren("level"))
		{
			troopLevelConfigs.Add(new TroopLevelConfig(level));
		}
	}

	public static void Init(BXmlNode root)
	{
		// The table is cleared before reading, so configs from an earlier Init do not survive. A
		// config root without a troops section leaves the table empty, and every Get then returns
		// null.
		s_configs.Clear();
		BXmlNode section = root.FindChild("troops");
		if (section == null)
		{
			return;
		}
		foreach (BXmlNode node in section.FindChildren("troop"))
		{
			TroopConfig config = new TroopConfig(node);
			// A later troop with the same id replaces the earlier one.
			s_configs[config.id] = config;
		}
	}

	/// <summary>
	/// Null for an id that is not a troop.
	/// </summary>
	public static TroopConfig Get(TagEnum troopType)
	{
		TroopConfig config;
		s_configs.TryGetValue(troopType, out config);
		return config;
	}

	public static TroopLevelConfig GetLevelConfig(TagEnum troopType, int level)
	{
		// Passing NULL as the nation means only a level entry without a nation can be returned.
		// This is because the nation-matching branch below is reached only for entries whose
		// nation is not NULL.
		return GetLevelConfig(troopType, TagEnum.NULL, level);
	}

	/// <summary>
	/// The nation's own entry for the level wins over the shared one. Null when the level is not
	/// configured.
	/// </summary>
	public static TroopLevelConfig GetLevelConfig(TagEnum troopType, TagEnum nation, int level)
	{
		TroopConfig config = Get(troopType);
		if (config == null)
		{
			return null;
		}
		TroopLevelConfig shared = null;
		// Example: a troop has a level 2 entry with no nation and a level 2 entry for nation X.
		// Asking for level 2 with X returns X's entry as soon as it is met. Asking with any other
		// nation returns the shared entry. If several shared entries have the same level, the last
		// one wins.
		foreach (TroopLevelConfig levelConfig in config.troopLevelConfigs)
		{
			if (levelConfig.level != level)
			{
				continue;
			}
			if (levelConfig.nation == TagEnum.NULL)
			{
				shared = levelConfig;
			}
			else if (levelConfig.nation == nation)
			{
				return levelConfig;
			}
		}
		return shared;
	}

	private static int HomeBonus(TagEnum stat)
	{
		return stat == TagEnum.NULL ? 0 : BonusOf(Main.GetInstance().pm, stat);
	}

	private static int BonusOf(PlayerModel pm, TagEnum stat)
	{
		// A null player model gives no bonus, so callers that pass no player get the bare base
		// value.
		return (stat == TagEnum.NULL || pm == null) ? 0 : pm.GetTotalStat(stat);
	}

	public static TagEnum GetType(TagEnum troopType)
	{
		TroopConfig config = Get(troopType);
		return config == null ? TagEnum.NULL : config.type;
	}

	public static bool HasTag(TagEnum troopType, TagEnum tag)
	{
		TroopConfig config = Get(troopType);
		return config != null && config.tags.Contains(tag);
	}

	public static bool IsAir(TagEnum troopType)
	{
		return HasTag(troopType, TagEnum.air_unit);
	}

	public static string GetDisplayName(TagEnum troopType, int level)
	{
		return GetDisplayName(troopType, TagEnum.NULL, level);
	}

	/// <summary>
	/// A level may name itself; otherwise the troop's name is used.
	/// </summary>
	public static string GetDisplayName(TagEnum troopType, TagEnum nation, int level)
	{
		TroopConfig config = Get(troopType);
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		// The key falls back in order. First comes the level's own name, which is null when the
		// level element has none. Then comes the troop's displayName. Last comes the tag's enum
		// name when the troop is not configured.
		string key = (levelConfig != null && levelConfig.displayName != null) ? levelConfig.displayName : (config != null ? config.displayName : Tag.GetStringFromTag(troopType));
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
	}

	public static int GetQueueCost(TagEnum troopType, int level)
	{
		// This and the other nation-less getters read only the shared level entry, so a
		// nation-specific entry never affects their result.
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		return levelConfig == null ? 0 : levelConfig.queueCost;
	}

	public static double GetBuildTime(TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		return levelConfig == null ? 0.0 : levelConfig.buildTime;
	}

	public static int GetUpgradeXP(TagEnum troopType, int level, TagEnum nation)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		return levelConfig == null ? 0 : levelConfig.upgradeXP;
	}

	public static float GetMaxHealthWithBonusesAtHome(TagEnum troopType, int level)
	{
		return GetMaxHealthWithBonusesAtHome(troopType, TagEnum.NULL, level);
	}

	public static float GetMaxHealthWithBonusesAtHome(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// Get cannot return null here, because a level entry was found for this troop. Example:
		// health 200 with a bonus of 15 gives 200 × 115 / 100 = 230.
		return levelConfig.health * (100f + HomeBonus(Get(troopType).healthBonusStat)) / 100f;
	}

	public static float GetDamageWithBonuses(TagEnum troopType, int level)
	{
		return GetDamageWithBonuses(troopType, TagEnum.NULL, level);
	}

	public static float GetDamageWithBonuses(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// Example: damage 40 with a bonus of 25 gives 50; with no bonus stat it stays 40.
		return levelConfig.damage * (100f + HomeBonus(Get(troopType).damageBonusStat)) / 100f;
	}

	public static int GetFlatDamageBonus(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		return levelConfig == null ? 0 : levelConfig.flatDamageBonus;
	}

	/// <summary>
	/// The multiplier against the level's damageBonusTarget, raised by pm's damage bonus when a
	/// player is given.
	/// </summary>
	public static float GetDamageBonusModifierWithBonuses(TagEnum troopType, int level, PlayerModel pm)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// When no level is found this returns 0, not the neutral multiplier 1. Example: modifier 2
		// with a pm bonus of 10 gives 2.2.
		return levelConfig.damageBonusModifier * (100f + BonusOf(pm, Get(troopType).damageBonusStat)) / 100f;
	}

	public static float GetAttackSpeed(TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		return levelConfig == null ? 0f : levelConfig.attackSpeed;
	}

	public static float GetAttackSpeedWithBonuses(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// The bonus raises the value in the same way as damage, so 1.0 with a bonus of 20 gives
		// 1.2.
		return levelConfig.attackSpeed * (100f + HomeBonus(Get(troopType).attackSpeedBonusStat)) / 100f;
	}

	public static float GetAttackRadiusWithBonuses(TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// Example: radius 5 with a range bonus of 10 gives 5.5.
		return levelConfig.attackRadius * (100f + HomeBonus(Get(troopType).rangeBonusStat)) / 100f;
	}

	public static bool IsMeleeRangeDescription(TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		return levelConfig != null && levelConfig.meleeRange;
	}

	public static bool IsHybrid(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		return levelConfig != null && levelConfig.hybrid;
	}

	/// <summary>
	/// Example: 30 s with a deploy bonus of 20 gives 24 s.
	/// </summary>
	public static float GetFirstDeployInSecondsWithBonuses(PlayerModel pm, TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// The clamp at 0 keeps a bonus of 100 or more from giving a negative time. For example, 30
		// s with a bonus of 120 gives 0 rather than −6.
		return levelConfig.firstDeploy * Mathf.Max(0f, 100f - BonusOf(pm, Get(troopType).deployBonusStat)) / 100f;
	}

	public static float GetDeployCooldownInSecondsWithBonuses(PlayerModel pm, TagEnum troopType, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, level);
		if (levelConfig == null)
		{
			return 0f;
		}
		// This applies the same shortening and clamp as the first deploy. For example, a 10 s
		// cooldown with a bonus of 50 gives 5 s.
		return levelConfig.deployCooldown * Mathf.Max(0f, 100f - BonusOf(pm, Get(troopType).deployBonusStat)) / 100f;
	}

	public static TagEnum GetDeployedUnitName(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		return levelConfig == null ? TagEnum.NULL : levelConfig.deployedUnit;
	}

	public static int GetDeployedUnitLevel(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		return levelConfig == null ? 0 : levelConfig.deployedUnitLevel;
	}

	/// <summary>
	/// Reads the home player's flat bonus, so it is only right at home.
	/// </summary>
	public static int HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(TagEnum troopType, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(troopType, nation, level);
		if (levelConfig == null)
		{
			return 0;
		}
		// The bonus is added as a whole number of units, not as a percentage. For example, 3 units
		// per use with a bonus of 2 gives 5.
		return levelConfig.unitsPerUse + HomeBonus(Get(troopType).unitsPerUseBonusStat);
	}

	public static List<GeneralDefenderData> GetGeneralDefenders(TagEnum general, TagEnum nation, int level)
	{
		TroopLevelConfig levelConfig = GetLevelConfig(general, nation, level);
		// The level's own list is returned, so changes made to it change the loaded config. A
		// missing level gets a fresh empty list.
		return levelConfig == null ? new List<GeneralDefenderData>() : levelConfig.generalDefenders;
	}
}
