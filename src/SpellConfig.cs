/*
 * Spell definitions are loaded from the config's spells section into a static table keyed by spell
 * id, and each entry keeps one effect list per spell level. Init clears the table and refills it,
 * so Get and GetAll see spells only after Init, and a second Init replaces them all. The static
 * bonus getters look up a spell, pick one of its three bonus stat tags, and read the player's
 * total in that stat. GetTotalDecoyHealthAmountWithBonus adds up the troop health of the decoy
 * spell's effects at one level.
 */
using System.Collections.Generic;

/// <summary>
/// &lt;spell id displayName radius cooldown ...&gt; with one &lt;level n&gt; of &lt;effect&gt;s per spell
/// level. The bonus getters read the percentage the player holds in the stat the spell names.
/// </summary>
public class SpellConfig
{
	/// <summary>
	/// Shared by every caller; a spell id that appears twice keeps the later entry.
	/// </summary>
	private static Dictionary<TagEnum, SpellConfig> s_configs = new Dictionary<TagEnum, SpellConfig>();

	public class SpellLevel
	{
		public List<SpellEffectConfig> effects = new List<SpellEffectConfig>();
	}

	public TagEnum id;
	public string displayName;
	public float radius;
	public float cooldown;
	public bool isTactic;
	public bool worldWarCoalitionArmy;
	public TagEnum damageBonusStat;
	public TagEnum convertBonusStat;
	public TagEnum durationBonusStat;
	public TagEnum projectileAnimation;
	public float projectileAnimationHeightOffset;
	public float projectileOffsetX;
	public float projectileOffsetY;
	public TagEnum projectileHitAnimation;
	public TagEnum forwardAttackParticle;
	public float forwardAttackParticleHeightOffset;
	public float forwardAttackParticleOffsetX;
	public float forwardAttackParticleOffsetY;
	/// <summary>
	/// Keyed by each level's n attribute; read through GetSpellLevel.
	/// </summary>
	private Dictionary<int, SpellLevel> m_levels = new Dictionary<int, SpellLevel>();

	public SpellConfig(BXmlNode node)
	{
		id = EntityConfig.ReadTag(node, "id");
		// Without a displayName the raw id text is used, and GetDisplayName then localizes
		// whichever string was kept.
		displayName = EntityConfig.ReadString(node, "displayName", node.GetAttribute("id"));
		radius = EntityConfig.ReadFloat(node, "radius", 0f);
		cooldown = EntityConfig.ReadFloat(node, "cooldown", 0f);
		isTactic = EntityConfig.ReadBool(node, "isTactic");
		worldWarCoalitionArmy = EntityConfig.ReadBool(node, "worldWarCoalitionArmy");
		damageBonusStat = EntityConfig.ReadTag(node, "damageBonusStat");
		convertBonusStat = EntityConfig.ReadTag(node, "convertBonusStat");
		durationBonusStat = EntityConfig.ReadTag(node, "durationBonusStat");
		projectileAnimation = EntityConfig.ReadTag(node, "projectileAnimation");
		projectileAnimationHeightOffset = EntityConfig.ReadFloat(node, "projectileAnimationHeightOffset", 0f);
		projectileOffsetX = EntityConfig.ReadFloat(node, "projectileOffsetX", 0f);
		projectileOffsetY = EntityConfig.ReadFloat(node, "projectileOffsetY", 0f);
		projectileHitAnimation = EntityConfig.ReadTag(node, "projectileHitAnimation");
		forwardAttackParticle = EntityConfig.ReadTag(node, "forwardAttackParticle");
		forwardAttackParticleHeightOffset = EntityConfig.ReadFloat(node, "forwardAttackParticleHeightOffset", 0f);
		forwardAttackParticleOffsetX = EntityConfig.ReadFloat(node, "forwardAttackParticleOffsetX", 0f);
		forwardAttackParticleOffsetY = EntityConfig.ReadFloat(node, "forwardAttackParticleOffsetY", 0f);
		foreach (BXmlNode level in node.FindChildren("level"))
		{
			SpellLevel spellLevel = new SpellLevel();
			foreach (BXmlNode effect in level.FindChildren("effect"))
			{
				spellLevel.effects.Add(new SpellEffectConfig(effect));
			}
			// A level without n counts as level 1, and a repeated n replaces the earlier level's
			// effects.
			m_levels[EntityConfig.ReadInt(level, "n", 1)] = spellLevel;
		}
	}

	public static void Init(BXmlNode root)
	{
		s_configs.Clear();
		// The table is cleared first, so a missing spells section leaves no spells at all.
		BXmlNode section = root.FindChild("spells");
		if (section == null)
		{
			return;
		}
		foreach (BXmlNode node in section.FindChildren("spell"))
		{
			SpellConfig config = new SpellConfig(node);
			s_configs[config.id] = config;
		}
	}

	public static SpellConfig Get(TagEnum spell)
	{
		SpellConfig config;
		// On a miss TryGetValue sets config to null, so an unknown spell gives null.
		s_configs.TryGetValue(spell, out config);
		return config;
	}

	public static IEnumerable<SpellConfig> GetAll()
	{
		return s_configs.Values;
	}

	public string GetDisplayName()
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(displayName);
	}

	/// <summary>
	/// A level that is not configured has no effects.
	/// </summary>
	public SpellLevel GetSpellLevel(int level)
	{
		SpellLevel spellLevel;
		// A fresh empty level is returned on each miss, so CastSpell refuses to cast at an
		// unconfigured level.
		return m_levels.TryGetValue(level, out spellLevel) ? spellLevel : new SpellLevel();
	}

	private static int Bonus(PlayerModel pm, TagEnum spell, System.Func<SpellConfig, TagEnum> stat)
	{
		SpellConfig config = Get(spell);
		// The selector chooses which bonus stat to read; an unknown spell, no player or an unset
		// stat gives 0.
		if (config == null || pm == null || stat(config) == TagEnum.NULL)
		{
			return 0;
		}
		return pm.GetTotalStat(stat(config));
	}

	public static float GetDamageBonus(TagEnum spell)
	{
		return Bonus(Main.GetInstance().pm, spell, c => c.damageBonusStat);
	}

	public static float GetConvertBonus(TagEnum spell)
	{
		return Bonus(Main.GetInstance().pm, spell, c => c.convertBonusStat);
	}

	/// <summary>
	/// In battle the attacker's bonus counts, otherwise the home player's.
	/// </summary>
	public static float GetDurationBonus(TagEnum spell, bool inBattle)
	{
		// In battle the attacker's model is read, not the home player's.
		PlayerModel pm = inBattle ? Main.GetInstance().battleMgr.GetAttackerModel() : Main.GetInstance().pm;
		return Bonus(pm, spell, c => c.durationBonusStat);
	}

	/// <summary>
	/// Sum over the decoy spell's decoy effects at that level of count times the decoy troop's health.
	/// </summary>
	public static int GetTotalDecoyHealthAmountWithBonus(int spellLevel)
	{
		SpellConfig config = Get(TagEnum.trade_decoy);
		if (config == null)
		{
			return 0;
		}
		float total = 0f;
		foreach (SpellEffectConfig effect in config.GetSpellLevel(spellLevel).effects)
		{
			// Only decoy-marked effects that name a troop count; for example, amounts 3 and 2 of a
			// troop with 100 health add 500.
			if (effect.markerType == TagEnum.trade_decoy && effect.troopType != TagEnum.NULL)
			{
				total += effect.amount * TroopConfig.GetMaxHealthWithBonusesAtHome(effect.troopType, spellLevel);
			}
		}
		// The float sum is truncated toward zero.
		return (int)total;
	}
}
