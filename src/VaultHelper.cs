/*
 * Keeps the state of one vault building: which resource is stored, how much, when it was
 * deposited, and the wonder and artifact bonuses active at deposit time. Deposit moves resources
 * out of the player's stats into the vault, and Withdraw returns the interest-adjusted amount only
 * when the player has room for all of it. Capacity, interest and the harvest indicator are
 * recomputed from live player stats on each call, falling back to the bonuses captured at deposit
 * time when the live ones are zero. Values are held in fuzzed wrappers that are always created and
 * read with the same coefficient sets, and GetSaveObject and LoadObject turn them into strings and
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VaultHelper
{
	private const int FAKE_RANDOM = 123456789;
	private const uint VAULT_XOR1 = 2884707798u;
	private const uint VAULT_XOR2 = 1507245221u;
	/// <summary>
	/// Amount, bonus and flag fields share this set; the deposit time uses the separate set below,
	/// and each field must be read with the set it was created with.
	/// </summary>
	private static FuzzingCoefficients vaultAmountCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = VAULT_XOR1, xor2 = VAULT_XOR2 };
	private static FuzzingCoefficients vaultTimeCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = VAULT_XOR1, xor2 = VAULT_XOR2 };

	private EntityController ec;

	private FuzzedInt m_storedAmount;

	private TagEnum m_storedKey;

	private FuzzedLong m_depositTime;

	private FuzzedInt m_wonderBonusAmount;

	/// <summary>
	/// Holds 1 when a wonder capacity bonus was active at the last deposit, otherwise 0;
	/// m_hadArtifact below follows the same rule.
	/// </summary>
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
	/// Unlike the constructor, this does not recreate the deposit time, and it also clears the
	/// stored key and both pick-hiding flags.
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
	/// Analytics gets the player's totals from before the amount is subtracted.
	/// </summary>
	public void Deposit(TagEnum resourceKey, int resourceAmount)
	{
		int totalStat = ec.pm.GetTotalStat(resourceKey);
		int totalMaxStat = ec.pm.GetTotalMaxStat(resourceKey);

		Analytics.GetEvent<SpendEvent>().Deposit(ec, resourceKey, resourceAmount, totalStat, totalMaxStat);

		m_storedKey = resourceKey;
		// The new amount is built from the current stored amount and the deposit, not from the
		// deposit alone.
		m_storedAmount = FuzzedInt.CreateAndAdd(ref vaultAmountCoefficients, m_storedAmount, resourceAmount);
		m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, Convert.ToInt64(Main.getTime()));
		// Bonuses are captured only when positive; otherwise the values from an earlier deposit
		// stay in place.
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
		// Subtraction happens after the vault state is written, then the entity is refreshed and
		// the player state saved.
		ec.pm.SimSubtract(resourceKey, resourceAmount);

		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Opens the vault window only for a building that is idle and at level 1 or higher.
	/// </summary>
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

	public void Withdraw()
	{
		int amountAfterInterest = GetAmountAfterInterest();
		int totalStat = ec.pm.GetTotalStat(m_storedKey);
		int totalMaxStat = ec.pm.GetTotalMaxStat(m_storedKey);

		// The whole interest-adjusted amount must fit: with 500 free room and 600 stored, nothing
		// happens and the vault keeps its contents.
		int freeRoom = totalMaxStat - totalStat;
		if (freeRoom >= amountAfterInterest)
		{
			int overflow = ec.pm.SimAdd(m_storedKey, amountAfterInterest);

			// Analytics records the amount that was added, minus the overflow SimAdd returned.
			Analytics.GetEvent<EarnEvent>().Withdraw(ec, m_storedKey, amountAfterInterest - overflow, totalStat, totalMaxStat);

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
	/// Clamps the stored amount to 0..capacity, using oil capacity for oil and the food/gold
	/// capacity otherwise, then adds interest once the withdrawal time has passed. Example: 1000
	/// stored, capacity 800, tech interest 10 and artifact interest 5 give 800 × 115 / 100 = 920.
	/// </summary>
	public int GetAmountAfterInterest()
	{
		bool withdrawTimePassed = HasWithdrawTimePassed();
		int interestPercent = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_INTEREST);
		int artifactInterestPercent = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedInterest_Vault);
		int storedAmount = m_storedAmount.Get(ref vaultAmountCoefficients);
		int capacity = GetFoodGoldCapacity();
		if (m_storedKey == TagEnum.OIL)
		{
			capacity = GetOilCapacity();
		}
		if (storedAmount > capacity)
		{
			storedAmount = capacity;
		}
		else if (storedAmount < 0)
		{
			storedAmount = 0;
		}
		// If either interest stat is positive but the withdrawal time has not passed, the clamped
		// amount is returned without interest.
		if (interestPercent > 0 || artifactInterestPercent > 0)
		{
			if (withdrawTimePassed)
			{
				interestPercent += artifactInterestPercent;
				float interestFactor = 100 + interestPercent;
				return Convert.ToInt32(storedAmount * interestFactor / 100f);
			}
		}
		return storedAmount;
	}

	/// <summary>
	/// Percentage bonuses scale the base capacity first and flat wonder and tech bonuses are added
	/// after. Example: base 1000, tech percent 10, artifact 5 give 1000 × 115 / 100 + 0.5 = 1150.5,
	/// truncated to 1150, then wonder 200 and tech 100 give 1450.
	/// </summary>
	public int GetFoodGoldCapacity()
	{
		int capacity = ec.GetStats().Get(TagEnum.vault_capacity);
		int techBonus = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS);
		int wonderBonus = ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		int percentBonus = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
		int artifactPercentBonus = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
		// When the live artifact stat is zero but one was captured at deposit, the captured amount
		// still counts, so capacity does not drop below what was stored.
		if (artifactPercentBonus == 0 && m_hadArtifact.Get(ref vaultAmountCoefficients) > 0)
		{
			artifactPercentBonus = m_artifactBonusAmount.Get(ref vaultAmountCoefficients);
		}
		if (percentBonus > 0 || artifactPercentBonus > 0)
		{
			capacity = (int)((float)capacity * (float)(100 + percentBonus + artifactPercentBonus) / 100f + 0.5f);
		}
		if (wonderBonus == 0 && m_hadWonder.Get(ref vaultAmountCoefficients) > 0)
		{
			wonderBonus = m_wonderBonusAmount.Get(ref vaultAmountCoefficients);
		}
		capacity += wonderBonus;
		capacity += techBonus;
		return capacity;
	}

	/// <summary>
	/// Same percentage rules as food/gold capacity, including the artifact fallback, but with no
	/// wonder bonus, and the flat tech oil bonus is added after scaling.
	/// </summary>
	public int GetOilCapacity()
	{
		int techBonus = ec.pm.GetTotalStat(TagEnum.TECH_vault_oil_capacity);
		int capacity = ec.GetStats().Get(TagEnum.vault_oil_capacity);
		int percentBonus = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
		int artifactPercentBonus = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
		if (artifactPercentBonus == 0 && m_hadArtifact.Get(ref vaultAmountCoefficients) > 0)
		{
			artifactPercentBonus = m_artifactBonusAmount.Get(ref vaultAmountCoefficients);
		}
		if (percentBonus > 0 || artifactPercentBonus > 0)
		{
			capacity = (int)((float)capacity * (float)(100 + percentBonus + artifactPercentBonus) / 100f + 0.5f);
		}
		capacity += techBonus;
		return capacity;
	}

	/// <summary>
	/// Only tech interest counts here; artifact interest alone does not mark the vault as boosted.
	/// </summary>
	public bool IsBoosted()
	{
		bool withdrawTimePassed = HasWithdrawTimePassed();
		int interestPercent = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_INTEREST);
		return withdrawTimePassed && interestPercent > 0;
	}

	/// <summary>
	/// Previews oil capacity as if the named tech were owned: the first nonpersistent delta for the
	/// oil-capacity tag is added to the scaled base. The captured artifact bonus is not used, and
	/// with no matching delta the unscaled base is returned.
	/// </summary>
	public int GetPotentialOilCapacity()
	{
		int baseCapacity = ec.GetStats().Get(TagEnum.vault_oil_capacity);
		TechConfig techConfig = TechConfig.Get("ep_industrial_x_03");
		foreach (DeltaConfig nonPersistentDelta in techConfig.nonPersistentDeltas)
		{
			if (nonPersistentDelta.tag == TagEnum.TECH_vault_oil_capacity)
			{
				int capacity = baseCapacity;
				int percentBonus = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_PERCENTAGE_BONUS);
				int artifactPercentBonus = ec.pm.GetTotalStat(TagEnum.artifactMod_IncreasedCapacity_Vault);
				if (percentBonus > 0 || artifactPercentBonus > 0)
				{
					capacity = (int)((float)capacity * (float)(100 + percentBonus + artifactPercentBonus) / 100f + 0.5f);
				}
				return capacity + nonPersistentDelta.GetAmount();
			}
		}
		return baseCapacity;
	}

	public bool CanDepositFoodGold()
	{
		return IsEmpty();
	}

	/// <summary>
	/// Oil deposits also need an oil capacity of at least 1; food and gold need only an empty
	/// vault.
	/// </summary>
	public bool CanDepositOil()
	{
		if (GetOilCapacity() < 1)
		{
			return false;
		}
		return IsEmpty();
	}

	/// <summary>
	/// The vault counts as empty when no resource key is set, whatever the stored amount reads.
	/// </summary>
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
			actionIconData.action = delegate
			{
				WinMgr.GetInstance().ShowVaultWin(ec);
			};
			actionIconDataList.Add(actionIconData);
		}
	}

	/// <summary>
	/// Amounts below 1 show the empty label. Otherwise the value is shown with the resource icon,
	/// prefixed by the bonus color when the entity is boosted, and extra rows follow for any
	/// positive tech or wonder capacity bonus.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		string title = string.Empty;
		int amountAfterInterest = GetAmountAfterInterest();
		if (amountAfterInterest < 1)
		{
			title = Main.GetInstance().miscMessagesMgr.GetWithLoc("vault_empty");
		}
		else
		{
			if (ec.IsBoosted())
			{
				title += UIMarkup.bonusColor;
			}
			title = title + NumericFormatter.ToDelimitedString(amountAfterInterest) + UIMarkup.GetResourceTextIcon(m_storedKey);
		}
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_vault");
		infoBarData.title = title;
		infoBarData.spriteId = "icon_action_vault";
		infoBarDataList.Add(infoBarData);
		int techBonus = ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS);
		if (techBonus > 0)
		{
			InfoBarData techBonusData = new InfoBarData();
			techBonusData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("tech_bonus");
			techBonusData.title = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(techBonus) + UIMarkup.endMarkup;
			techBonusData.spriteId = "icon_action_vault";
			infoBarDataList.Add(techBonusData);
		}
		int wonderBonus = ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		if (wonderBonus > 0)
		{
			InfoBarData wonderBonusData = new InfoBarData();
			wonderBonusData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_bonus");
			wonderBonusData.title = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(wonderBonus) + UIMarkup.endMarkup;
			wonderBonusData.spriteId = "icon_action_vault";
			infoBarDataList.Add(wonderBonusData);
		}
	}

	/// <summary>
	/// The current and max capacities include the flat tech and wonder bonuses but no percentage
	/// bonuses, while the next-level amount is shown raw and only when positive.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int currentCapacity = ec.GetCurrentLevelAmount(TagEnum.vault_capacity) + ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS) + ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		int nextLevelAmount = ec.GetNextLevelAmount(TagEnum.vault_capacity);
		int maxCapacity = ec.GetMaxLevelAmount(TagEnum.vault_capacity) + ec.pm.GetTotalStat(TagEnum.TECH_VAULT_CAPACITY_BONUS) + ec.pm.GetTotalStat(TagEnum.WONDER_VAULT_CAP_BONUS);
		InfoBarData infoBarData = new InfoBarData
		{
			subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_vault"),
			current = currentCapacity,
			max = maxCapacity,
			title = NumericFormatter.ToDelimitedString(currentCapacity)
		};
		if (nextLevelAmount > 0)
		{
			infoBarData.changedAmount = NumericFormatter.ToDelimitedString(nextLevelAmount);
		}
		infoBarData.spriteId = "icon_action_vault";
		infoBarDataList.Add(infoBarData);
	}

	/// <summary>
	/// Shows the harvest pick only at the peaceful home scene while the building is not upgrading
	/// and neither hide flag is set. Its background is disabled while the player's storage cannot
	/// take more of the stored resource.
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
			// While the disabled pick is hidden, each update checks whether storage has room again
			// and clears the flag, so the pick can show on a later update.
			if (m_hideDisabledPick && ec.pm.CanHoldMoreResource(GetStoredKey()))
			{
				m_hideDisabledPick = false;
			}
			if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}

	/// <summary>
	/// Creates the pick lazily and reuses it; OnRemovedFromSimulation drops the reference so a new
	/// one is attached next time.
	/// </summary>
	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Vault);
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

	public bool CanHarvest()
	{
		if (ec.IsUpgrading())
		{
			return false;
		}
		// The stored key is passed, so this is always the interest-adjusted amount; after a
		// withdrawal it reads 0 and no pick is shown.
		int storedAmount = GetStoredAmount(GetStoredKey());
		bool withdrawTimePassed = HasWithdrawTimePassed();
		if (storedAmount > 0 && withdrawTimePassed)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the entity controller's deposit time, not this class's GetDepositTime, plus the level's
	/// withdrawal time; the time has passed once that sum is at or before the current time.
	/// </summary>
	private bool HasWithdrawTimePassed()
	{
		double depositTime = ec.GetDepositTime();
		double withdrawalTime = ec.GetStats().Get(TagEnum.vault_withdrawal_time);
		double timeLeft = depositTime + withdrawalTime - Main.getTime();
		if (timeLeft <= 0.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every value is saved as a string, which LoadObject relies on when it casts and parses each
	/// entry.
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

	/// <summary>
	/// A non-dictionary argument makes data null, and the first lookup then throws a
	/// NullReferenceException. The bonus keys are optional: saves without them leave the current
	/// bonus fields unchanged.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_storedAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)data["m_storedAmount"]));
		m_storedKey = Tag.GetTagFromString((string)data["m_storedKey"]);
		// The deposit time goes through double before becoming a long, so it also parses a string
		// with a fractional part.
		double depositTime = Convert.ToDouble((string)data["m_depositTime"]);
		m_depositTime = FuzzedLong.Create(ref vaultTimeCoefficients, Convert.ToInt64(depositTime));
		if (data.ContainsKey("m_hadWonder"))
		{
			m_hadWonder = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)data["m_hadWonder"]));
			m_wonderBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)data["m_wonderBonusAmount"]));
		}
		if (data.ContainsKey("m_hadArtifact"))
		{
			m_hadArtifact = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)data["m_hadArtifact"]));
			m_artifactBonusAmount = FuzzedInt.Create(ref vaultAmountCoefficients, int.Parse((string)data["m_artifactBonusAmount"]));
		}
	}
}
