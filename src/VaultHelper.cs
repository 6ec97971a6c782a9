using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one resource locked in a building: its key, amount and deposit time, plus the wonder and
/// artifact bonuses captured at deposit. Amounts and time are kept fuzzed and must be read back
/// with the coefficient set they were created with.
/// </summary>
public class VaultHelper
{
	private const int FAKE_RANDOM = 123456789;
	private const uint VAULT_XOR1 = 2884707798u;
	private const uint VAULT_XOR2 = 1507245221u;
	private static FuzzingCoefficients vaultAmountCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = VAULT_XOR1, xor2 = VAULT_XOR2 };
	private static FuzzingCoefficients vaultTimeCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = VAULT_XOR1, xor2 = VAULT_XOR2 };

	private EntityController ec;

	private FuzzedInt m_storedAmount;

	private TagEnum m_storedKey;

	private FuzzedLong m_depositTime;

	private FuzzedInt m_wonderBonusAmount;

	private FuzzedInt m_hadWonder;

	private FuzzedInt m_artifactBonusAmount;

	private FuzzedInt m_hadArtifact;

	private GuitarPickController m_guitarPick;

	private bool m_hideDisabledPick;

	private bool m_hideGuitarPick;

	public VaultHelper(EntityController ec)
	{
		this.ec = ec;
		m_storedAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, 0L);
		m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
	}

	/// <summary>
	/// The deposit time is not cleared here. Whether the vault is empty depends on m_storedKey
	/// alone.
	/// </summary>
	public void Reset()
	{
		m_storedAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
		m_storedKey = TagEnum.NULL;
		m_hideDisabledPick = false;
		m_hideGuitarPick = false;
	}

	public void OnRemovedFromSimulation()
	{
		m_guitarPick = null;
	}

	/// <summary>
	/// The stat totals are read before the subtraction, so analytics gets the pre-deposit values.
	/// The amount is added to any existing stored amount, and the timer restarts. A bonus snapshot
	/// is overwritten only when the bonus is currently positive. Otherwise the older snapshot
	/// stays.
	/// </summary>
	public void Deposit(TagEnum resourceKey, int resourceAmount)
	{
		int totalStat = ec.pm.GetTotalStat(resourceKey);
		int totalMaxStat = ec.pm.GetTotalMaxStat(resourceKey);

		Analytics.GetEvent<SpendEvent>().Deposit(ec, resourceKey, resourceAmount, totalStat, totalMaxStat);

		m_storedKey = resourceKey;
		m_storedAmount = FuzzedInt.CreateAndAdd(ref vaultAmountCoefficients, m_storedAmount, resourceAmount);
		// Converting to Int64 rounds the game time to a whole number.
		m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, Convert.ToInt64(Main.getTime()));
		if (ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS) > 0)
		{
			m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, 1);
			m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS));
		}
		if (ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault) > 0)
		{
			m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, 1);
			m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault));
		}
		ec.pm.SimSubtract(resourceKey, resourceAmount);

		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void DoDoubleTapAction()
	{
		if (ec.IsUpgrading())
		{
			return;
		}
		if (ec.IsResearching())
		{
			return;
		}
		if (ec.GetLevel() < 1)
		{
			return;
		}
		WinMgr.GetInstance().ShowVaultWin(ec);
	}

	/// <summary>
	/// Pays out only when the free room holds the full amount. Otherwise nothing changes, and there
	/// is no partial withdrawal. Example: max 1000, current 800, due 300 gives room 200, so the
	/// vault stays full.
	/// </summary>
	public void Withdraw()
	{
		int amountAfterInterest = GetAmountAfterInterest();
		int totalStat = ec.pm.GetTotalStat(m_storedKey);
		int totalMaxStat = ec.pm.GetTotalMaxStat(m_storedKey);

		int num = totalMaxStat - totalStat;
		if (num >= amountAfterInterest)
		{
			int num2 = ec.pm.SimAdd(m_storedKey, amountAfterInterest);

			Analytics.GetEvent<EarnEvent>().Withdraw(ec, m_storedKey, amountAfterInterest - num2, totalStat, totalMaxStat);

			m_storedAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
			m_storedKey = TagEnum.NULL;
			m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, 0L);
			m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
			m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
			m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
			m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, 0);
			Main.GetInstance().UpdateEntity(ec);
			Main.GetInstance().SavePlayerState();
		}
	}

	public TagEnum GetStoredKey()
	{
		return m_storedKey;
	}

	public int GetStoredAmount(TagEnum resourceKey)
	{
		if (resourceKey == m_storedKey)
		{
			return GetAmountAfterInterest();
		}
		return 0;
	}

	/// <summary>
	/// The stored amount is first clamped to [0, capacity], using oil capacity for OIL and
	/// food/gold capacity otherwise. Interest applies only once the withdrawal time has passed, at
	/// the sum of the tech and artifact percentages. Example: 5000 stored at 10 + 5 gives 5750.
	/// Convert.ToInt32 rounds to the nearest even value on .5.
	/// </summary>
	public int GetAmountAfterInterest()
	{
		int num = 0;
		bool flag = HasWithdrawTimePassed();
		int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_INTEREST);
		int totalStat2 = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedInterest_Vault);
		int num2 = m_storedAmount.Get(ref vaultAmountCoefficients);
		int foodGoldCapacity = GetFoodGoldCapacity();
		if (m_storedKey == TagEnum.OIL)
		{
			foodGoldCapacity = GetOilCapacity();
		}
		if (num2 > foodGoldCapacity)
		{
			num2 = foodGoldCapacity;
		}
		else if (num2 < 0)
		{
			num2 = 0;
		}
		if (totalStat > 0 || totalStat2 > 0)
		{
			if (flag)
			{
				totalStat += totalStat2;
				float num3 = (float)(100 + totalStat);
				num = Convert.ToInt32((float)num2 * num3 / 100f);
				return num;
			}
		}
		num = num2;
		return num;
	}

	/// <summary>
	/// The base capacity is scaled by the percentage bonuses and rounded half up. Flat wonder and
	/// tech bonuses are added after scaling. Example: base 10000 at 10% + 5% gives 11500, then
	/// +2000 wonder and +500 tech gives 14000. A bonus that is now zero falls back to the snapshot
	/// taken at deposit.
	/// </summary>
	public int GetFoodGoldCapacity()
	{
		int num = ec.GetStats().Get(TagEnum.vault_capacity);
		int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS);
		int totalStat2 = ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		int totalStat3 = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
		int num2 = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
		if (num2 == 0 && m_hadArtifact.Get(ref vaultAmountCoefficients) > 0)
		{
			num2 = m_artifactBonusAmount.Get(ref vaultAmountCoefficients);
		}
		if (totalStat3 > 0 || num2 > 0)
		{
			num = (int)((float)num * (float)(100 + totalStat3 + num2) / 100f + 0.5f);
		}
		if (totalStat2 == 0 && m_hadWonder.Get(ref vaultAmountCoefficients) > 0)
		{
			totalStat2 = m_wonderBonusAmount.Get(ref vaultAmountCoefficients);
		}
		int num3 = num;
		num3 += totalStat2;
		num3 += totalStat;
		return (num3);
	}

	/// <summary>
	/// Uses the same percentage scaling as food/gold, but has no wonder term. The flat tech oil
	/// bonus is added after scaling.
	/// </summary>
	public int GetOilCapacity()
	{
		int num = ec.pm.GetTotalStat(TagEnum.TECH_vault_oil_capacity);
		int num2 = ec.GetStats().Get(TagEnum.vault_oil_capacity);
		int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
		int num3 = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
		if (num3 == 0 && m_hadArtifact.Get(ref vaultAmountCoefficients) > 0)
		{
			num3 = m_artifactBonusAmount.Get(ref vaultAmountCoefficients);
		}
		if (totalStat > 0 || num3 > 0)
		{
			num2 = (int)((float)num2 * (float)(100 + totalStat + num3) / 100f + 0.5f);
		}
		num2 += num;
		return num2;
	}

	public bool IsBoosted()
	{
		bool flag = HasWithdrawTimePassed();
		int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_INTEREST);
		return flag && totalStat > 0;
	}

	/// <summary>
	/// Oil capacity as it would be with tech "ep_industrial_x_03": the scaled base plus that tech's
	/// oil delta. Falls back to the unscaled base when the tech has no such delta. Deposit-time
	/// snapshots are not used here.
	/// </summary>
	public int GetPotentialOilCapacity()
	{
		int num = ec.GetStats().Get(TagEnum.vault_oil_capacity);
		TechConfig techConfig = TechConfig.Get("ep_industrial_x_03");
		foreach (DeltaConfig nonPersistentDelta in techConfig.nonPersistentDeltas)
		{
			if (nonPersistentDelta.tag == TagEnum.TECH_vault_oil_capacity)
			{
				int num2 = num;
				int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
				int totalStat2 = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
				if (totalStat > 0 || totalStat2 > 0)
				{
					num2 = (int)((float)num2 * (float)(100 + totalStat + totalStat2) / 100f + 0.5f);
				}
				return (num2 + nonPersistentDelta.GetAmount());
			}
		}
		return num;
	}

	public bool CanDepositFoodGold()
	{
		return IsEmpty();
	}

	/// <summary>
	/// An oil deposit also needs at least 1 oil capacity.
	/// </summary>
	public bool CanDepositOil()
	{
		if (GetOilCapacity() < 1)
		{
			return false;
		}
		return IsEmpty();
	}

	private bool IsEmpty()
	{
		return m_storedKey == TagEnum.NULL;
	}

	public double GetDepositTime()
	{
		return Convert.ToDouble(m_depositTime.Get(ref vaultTimeCoefficients));
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (!ec.IsUpgrading())
		{
			ActionIconData actionIconData = new ActionIconData();
			actionIconData.id = "action_vault";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_vault");
			actionIconData.icon = "vaulticon";
			actionIconData.action = (Action)delegate
			{
				WinMgr.GetInstance().ShowVaultWin(ec);
			};
			actionIconDataList.Add(actionIconData);
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		string empty = string.Empty;
		int amountAfterInterest = GetAmountAfterInterest();
		// Anything below 1 shows the empty label instead of a number.
		if (amountAfterInterest < 1)
		{
			empty = Main.GetInstance().miscMessagesMgr.GetWithLoc("vault_empty");
		}
		else
		{
			if (ec.IsBoosted())
			{
				empty += UIMarkup.bonusColor;
			}
			empty = empty + NumericFormatter.ToDelimitedString(amountAfterInterest) + UIMarkup.GetResourceTextIcon(m_storedKey);
		}
		InfoBarData infoBarData;
		infoBarData = new InfoBarData();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_vault");
		infoBarData.title = empty;
		infoBarData.spriteId = "icon_action_vault";
		infoBarDataList.Add(infoBarData);
		int totalStat = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS);
		if (totalStat > 0)
		{
			InfoBarData infoBarData2;
			infoBarData2 = new InfoBarData();
			infoBarData2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_bonus");
			infoBarData2.title = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(totalStat) + UIMarkup.endMarkup;
			infoBarData2.spriteId = "icon_action_vault";
			infoBarDataList.Add(infoBarData2);
		}
		int totalStat2 = ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		if (totalStat2 > 0)
		{
			InfoBarData infoBarData3;
			infoBarData3 = new InfoBarData();
			infoBarData3.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_bonus");
			infoBarData3.title = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(totalStat2) + UIMarkup.endMarkup;
			infoBarData3.spriteId = "icon_action_vault";
			infoBarDataList.Add(infoBarData3);
		}
	}

	/// <summary>
	/// Current and max include the flat tech and wonder bonuses but not the percentage bonuses. The
	/// next-level amount is shown raw.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int num = ec.GetCurrentLevelAmount(TagEnum.vault_capacity) + ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS) + ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		int num2 = ec.GetNextLevelAmount(TagEnum.vault_capacity);
		int num3 = ec.GetMaxLevelAmount(TagEnum.vault_capacity) + ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS) + ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		InfoBarData infoBarData = new InfoBarData
		{
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_vault"),
			current = num,
			max = num3,
			title = NumericFormatter.ToDelimitedString(num)
		};
		if (num2 > 0)
		{
			infoBarData.changedAmount = NumericFormatter.ToDelimitedString(num2);
		}
		infoBarData.spriteId = "icon_action_vault";
		infoBarDataList.Add(infoBarData);
	}

	/// <summary>
	/// The pick shows only at home, when not upgrading and not hidden. A hidden-disabled pick is
	/// un-hidden in the else branch once the resource has room again, so it reappears on a later
	/// tick.
	/// </summary>
	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && !ec.IsUpgrading() && !m_hideDisabledPick)
		{
			if (CanHarvest() && !m_hideGuitarPick)
			{
				EnsureGuitarPick();
				Util.EnableGameObject(m_guitarPick.gameObject);
				if (!ec.pm.CanHoldMoreResource(GetStoredKey()))
				{
					m_guitarPick.ShowDisabledBackground();
				}
				else
				{
					m_guitarPick.ShowEnabledBackground();
				}
			}
			else if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
		else
		{
			if (m_hideDisabledPick && ec.pm.CanHoldMoreResource(GetStoredKey()))
			{
				m_hideDisabledPick = false;
			}
			if (m_guitarPick != null && m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}

	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			GuitarPick.Icon icon = GuitarPick.Icon.Vault;
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, icon);
		}
	}

	public void SetHideGuitarPick(bool yesno)
	{
		m_hideGuitarPick = yesno;
	}

	public void SetHideDisabledPick(bool active)
	{
		m_hideDisabledPick = active;
	}

	/// <summary>
	/// Harvestable only when the interest-adjusted stored amount is positive and the withdrawal
	/// time has passed.
	/// </summary>
	public bool CanHarvest()
	{
		if (ec.IsUpgrading())
		{
			return false;
		}
		int storedAmount = GetStoredAmount(GetStoredKey());
		bool flag = HasWithdrawTimePassed();
		if (storedAmount > 0 && flag)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Time left is deposit time + withdrawal time - now. Zero or less counts as passed. Example:
	/// 1000 + 3600 - 4600 = 0, so it has passed.
	/// </summary>
	private bool HasWithdrawTimePassed()
	{
		double depositTime = ec.GetDepositTime();
		double num = ec.GetStats().Get(TagEnum.vault_withdrawal_time);
		double num2 = depositTime + num - Main.getTime();
		if (num2 <= 0.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every value is saved as a plain decimal string, and the key as its tag string.
	/// </summary>
	public object GetSaveObject()
	{
		return new Dictionary<string, object>
		{
			{
				"m_storedAmount",
				m_storedAmount.Get(ref vaultAmountCoefficients).ToString()
			},
			{
				"m_storedKey",
				Tag.GetStringFromTag(m_storedKey)
			},
			{
				"m_depositTime",
				m_depositTime.Get(ref vaultTimeCoefficients).ToString()
			},
			{
				"m_hadWonder",
				m_hadWonder.Get(ref vaultAmountCoefficients).ToString()
			},
			{
				"m_wonderBonusAmount",
				m_wonderBonusAmount.Get(ref vaultAmountCoefficients).ToString()
			},
			{
				"m_hadArtifact",
				m_hadArtifact.Get(ref vaultAmountCoefficients).ToString()
			},
			{
				"m_artifactBonusAmount",
				m_artifactBonusAmount.Get(ref vaultAmountCoefficients).ToString()
			}
		};
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_storedAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)dictionary["m_storedAmount"]));
		m_storedKey = Tag.GetTagFromString((string)dictionary["m_storedKey"]);
		// The deposit time is parsed as a double, then rounded to a long.
		double num = Convert.ToDouble((string)dictionary["m_depositTime"]);
		m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, Convert.ToInt64(num));
		// When a "had" key is present, its amount key must be too, or the indexer throws
		// KeyNotFoundException. When absent, the fields keep their current values. int.Parse
		// throws on malformed text.
		if (dictionary.ContainsKey("m_hadWonder"))
		{
			m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)dictionary["m_hadWonder"]));
			m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)dictionary["m_wonderBonusAmount"]));
		}
		if (dictionary.ContainsKey("m_hadArtifact"))
		{
			m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)dictionary["m_hadArtifact"]));
			m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)dictionary["m_artifactBonusAmount"]));
		}
	}
}
