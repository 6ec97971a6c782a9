using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Casts spells in battle and keeps each spell's cooldown.
/// </summary>
public class SpellMgr
{
	public static SpellMgr instance;

	public class CastSpellConfig
	{
		public TagEnum spellToCast;
		public float posX;
		public float posY;
	}

	private Dictionary<TagEnum, double> m_readyTimes = new Dictionary<TagEnum, double>();

	public void Init()
	{
		m_readyTimes.Clear();
	}

	public void Reset()
	{
		m_readyTimes.Clear();
	}

	public bool OnCooldown(TagEnum spell)
	{
		double readyTime;
		return m_readyTimes.TryGetValue(spell, out readyTime) && BattleTime() < readyTime;
	}

	/// <summary>
	/// Cooldowns run on the world's fixed-update clock, so a replay refuses and allows the same
	/// casts on the same ticks as the battle it shows.
	/// </summary>
	private static double BattleTime()
	{
		return Main.GetInstance().GetFixedUpdateCount() * (double)Time.fixedDeltaTime;
	}

	/// <summary>
	/// Tactics are spells whose failed cast is worth telling the player about.
	/// </summary>
	public static bool ShouldDisplayTacticCastFailed(TagEnum spell)
	{
		SpellConfig config = SpellConfig.Get(spell);
		return config != null && config.isTactic;
	}

	/// <summary>
	/// Casts the spell at the caster's level of it (the attacker's when no caster is given):
	/// damage effects hurt the area, summon effects deploy their troops there; a turtle ship as
	/// caster fires it from its cannons. Fails for an unknown spell, one on cooldown (unless
	/// ignoreCooldown), or a level with no effects. The cooldown starts on success.
	/// </summary>
	public bool CastSpell(TagEnum spell, Vector3 position, EntityController caster, bool ignoreCooldown)
	{
		SpellConfig config = SpellConfig.Get(spell);
		if (config == null || (!ignoreCooldown && OnCooldown(spell)))
		{
			return false;
		}
		Main main = Main.GetInstance();
		PlayerModel attacker = caster != null ? caster.pm : main.battleMgr.GetAttackerModel();
		int level = Mathf.Max(1, attacker.GetTroopLevel(spell));
		List<SpellEffectConfig> effects = config.GetSpellLevel(level).effects;
		if (effects.Count == 0)
		{
			return false;
		}
		// A turtle ship casting fires the spell from its cannons instead.
		if (caster != null && caster.GetTurtleShipHelper() != null)
		{
			caster.GetTurtleShipHelper().PerformSpellAttack(config, level, position);
		}
		else
		{
			foreach (SpellEffectConfig effect in effects)
			{
				if (effect.troopType != TagEnum.NULL)
				{
					for (int i = 0; i < effect.amount; i++)
					{
						main.DeployTroopByModel(new TroopModel(effect.troopType, level, attacker.GetNation(), 1, 0, -1), position, attacker, caster);
					}
				}
				else if (effect.type == "damage")
				{
					Util.DoAoeDamage(effect, spell, effect.amount, config.radius, position, attacker);
				}
			}
		}
		m_readyTimes[spell] = BattleTime() + config.cooldown;
		return true;
	}
}
