/*
 * Manages a building's fill level, a resource amount paid up to the entity's ACTIVATION_COST and
 * spent by USE_COST per use. Two values are kept: the saved fill level, and a battle copy taken
 * when the entity joins the simulation. ChargeBattleUse draws down the battle copy, which drives
 * the boosted display. Fill pays the shortfall from the resource named in config, or opens a buy
 * popup that calls Fill again. FreeFill tops up without payment. Only the fill level is saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActivationHelper
{
	private const int FAKE_RANDOM = 123456789;

	private const uint ACTIVE_XOR1 = 570270625u;

	private const uint ACTIVE_XOR2 = 937504447u;

	public static FuzzingCoefficients activeCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = ACTIVE_XOR1,
		xor2 = ACTIVE_XOR2
	};

	private EntityController ec;

	private FuzzedInt m_fillLevel;

	private FuzzedInt m_battleFillLevel;

	private GuitarPickController m_guitarPick;

	private bool m_guitarPickVisible;

	public ActivationHelper(EntityController ec)
	{
		this.ec = ec;
		m_fillLevel = FuzzedInt.Create(ref activeCoefficients, 0);
		m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, 0);
	}

	private ActivationHelperConfig Config()
	{
		return ec.c.activationHelperConfig;
	}

	public void Reset()
	{
		m_fillLevel = FuzzedInt.Create(ref activeCoefficients, 0);
		m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, 0);
	}

	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.RearmTrap);
		}
	}

	public void OnAddedToSimulation()
	{
		m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, m_fillLevel.Get(ref activeCoefficients));
		ec.UpdateDisplay(forceUpdate: false);
	}

	public void OnRemovedFromSimulation()
	{
		// Drops the reference so a new pick is attached and shown the next time one is needed.
		m_guitarPick = null;
		m_guitarPickVisible = false;
	}

	public void FixedUpdate()
	{
		// The visible flag stops the pick from being re-enabled on every tick. The hide branch
		// does not check for peaceful home, so an upgrade or a full level hides the pick anywhere.
		if (Main.GetInstance().IsAtPeacefulHome() && !ec.IsUpgrading() && !m_guitarPickVisible && CostToFill() > 0)
		{
			EnsureGuitarPick();
			Util.EnableGameObject(m_guitarPick.gameObject);
			m_guitarPickVisible = true;
		}
		else if (m_guitarPick != null && m_guitarPick.gameObject.activeSelf && (ec.IsUpgrading() || CostToFill() < 1))
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
			m_guitarPickVisible = false;
		}
	}

	public int GetFillLevel()
	{
		return m_fillLevel.Get(ref activeCoefficients);
	}

	public void ChargeBattleUse()
	{
		// The battle level can go below zero when USE_COST exceeds what remains. Once it is under
		// one, the secondary display is refreshed to drop the boosted look.
		m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, m_battleFillLevel.Get(ref activeCoefficients) - ec.GetStats().Get(TagEnum.USE_COST));
		if (GetBattleFill() < 1)
		{
			ec.UpdateSecondaryDisplay();
		}
	}

	public int GetBattleFill()
	{
		return m_battleFillLevel.Get(ref activeCoefficients);
	}

	public void ChargeUse()
	{
		// Only the persistent level drops here. The entity is saved right away only when
		// ShouldSaveInBattle allows it.
		m_fillLevel = FuzzedInt.Create(ref activeCoefficients, m_fillLevel.Get(ref activeCoefficients) - ec.GetStats().Get(TagEnum.USE_COST));
		if (Main.GetInstance().ShouldSaveInBattle())
		{
			Main.GetInstance().UpdateEntity(ec, null);
		}
	}

	/// <summary>
	/// Returns the shortfall to full; for example, a cost of 500 with 120 filled gives 380. Zero or
	/// less means the building is full.
	/// </summary>
	private int CostToFill()
	{
		int activationCost = ec.GetStats().Get(TagEnum.ACTIVATION_COST);
		return activationCost - GetFillLevel();
	}

	private void Fill()
	{
		TagEnum resourceKey = Config().resourceKey;
		int totalStat = ec.pm.GetTotalStat(resourceKey);
		int totalMaxStat = ec.pm.GetTotalMaxStat(resourceKey);
		int costToFill = CostToFill();
		// If the player can pay, the shortfall is subtracted and both levels are set to full. The
		// spend is then reported with the stock and cap read before paying, and the player and
		// entity are saved. Otherwise the popup asks only for the missing part, e.g. 380 needed
		// with 300 held asks for 80, and retries through Fill.
		if (totalStat >= CostToFill())
		{
			ec.pm.SimSubtract(resourceKey, CostToFill());
			m_fillLevel = FuzzedInt.Create(ref activeCoefficients, ec.GetStats().Get(TagEnum.ACTIVATION_COST));
			m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, m_fillLevel.Get(ref activeCoefficients));
			ec.UpdateSecondaryDisplay();
			Analytics.Platform.SpendEvent("fill", "building", string.Empty, Config().resourceKey, costToFill, Convert.ToString(ec.entityId), ec.GetLevel(), 1, totalStat, totalMaxStat, null);
			Main.GetInstance().SavePlayerState();
			Main.GetInstance().UpdateEntity(ec, null);
		}
		else
		{
			WinMgr.GetInstance().ShowResourceBuyPopup(CostToFill() - totalStat, Config().resourceKey, "building", ec.entityId.ToString(), ec.GetLevel(), Fill);
		}
	}

	public void FreeFill()
	{
		m_fillLevel = FuzzedInt.Create(ref activeCoefficients, ec.GetStats().Get(TagEnum.ACTIVATION_COST));
		m_battleFillLevel = FuzzedInt.Create(ref activeCoefficients, m_fillLevel.Get(ref activeCoefficients));
		ec.UpdateSecondaryDisplay();
		Main.GetInstance().UpdateEntity(ec, null);
	}

	public void UpdateSecondaryDisplay()
	{
		if (!ec.IsUpgrading())
		{
			string stateName = string.Empty;
			if (GetBattleFill() > 0)
			{
				int level = ec.GetLevel();
				stateName = "level_" + level + "_boosted";
			}
			// While charged, the level's boosted state, such as level_3_boosted, is shown if the
			// display defines it. Otherwise the secondary state is removed.
			if (ec.display.HasSecondaryState(stateName))
			{
				ec.display.ChangeSecondaryState(stateName);
			}
			else
			{
				ec.display.RemoveCurrentState("secondary");
			}
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_activation_fill_level");
		infoBarData.title = NumericFormatter.ToDelimitedString(GetFillLevel()) + " / " + NumericFormatter.ToDelimitedString(ec.GetStats().Get(TagEnum.ACTIVATION_COST));
		infoBarData.max = ec.GetStats().Get(TagEnum.ACTIVATION_COST);
		infoBarData.current = GetFillLevel();
		infoBarData.spriteId = "icon_action_defense_uses";
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int currentCost = ec.GetStats().Get(TagEnum.ACTIVATION_COST);
		// The next-level cost is the current cost plus GetNextLevelAmount, so costIncrease equals
		// that amount. It is shown only when positive.
		int nextLevelCost = ec.GetStats().Get(TagEnum.ACTIVATION_COST) + ec.GetNextLevelAmount(TagEnum.ACTIVATION_COST);
		int costIncrease = nextLevelCost - currentCost;
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_activation_fill_level");
		infoBarData.title = NumericFormatter.ToDelimitedString(currentCost);
		infoBarData.max = ec.GetMaxStats().Get(TagEnum.ACTIVATION_COST);
		if (costIncrease > 0)
		{
			infoBarData.changedAmount = NumericFormatter.ToDelimitedString(costIncrease);
		}
		infoBarData.spriteId = "icon_action_defense_uses";
		infoBarDataList.Add(infoBarData);
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// Offered only for an entity that is not upgrading, has a nonzero level and is at least
		// one short of full. The cost shown is the shortfall at the moment the list is built.
		if (!ec.IsUpgrading() && ec.GetLevel() != 0 && CostToFill() >= 1)
		{
			ActionIconData actionIconData = new ActionIconData();
			actionIconData.id = "action_boost";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_activation_fill");
			if (ec.HasTag(TagEnum.event_boost_mayan))
			{
				actionIconData.icon = "collectfood";
			}
			else
			{
				actionIconData.icon = "fill";
			}
			actionIconData.costType = Config().resourceKey;
			actionIconData.cost = CostToFill();
			actionIconData.action = delegate
			{
				Fill();
			};
			actionIconDataList.Add(actionIconData);
		}
	}

	public object GetSaveObject()
	{
		return new Dictionary<string, object>
		{
			["m_fillLevel"] = m_fillLevel.Get(ref activeCoefficients)
		};
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data.ContainsKey("m_fillLevel"))
		{
			// A missing key keeps the current level. The battle level is not restored here;
			// OnAddedToSimulation copies it from the fill level.
			m_fillLevel = FuzzedInt.Create(ref activeCoefficients, Convert.ToInt32(data["m_fillLevel"]));
		}
	}
}
