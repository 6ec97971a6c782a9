/*
 * Tracks one tier of an achievement: its progress is copied from a lifetime quest stat, its target
 * amount comes from config, and a flag records whether its reward was claimed. Update refreshes
 * the progress and reports the unlock to SocialNetworkMgr once per instance. ClaimReward marks the
 * tier claimed, applies its deltas to the player and resets the owning achievement's temp counter.
 * Progress and the claimed flag are FuzzedInt values, written with Create and read with Get under
 * the same static coefficients. Only the claimed flag is saved; Update rebuilds progress.
 */
using System.Collections.Generic;

public class AchievementTier
{
	private const int FAKE_RANDOM = 123456789;

	private const uint TIER_XOR1 = 1336066842u;

	private const uint TIER_XOR2 = 1604473764u;

	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = TIER_XOR1,
		xor2 = TIER_XOR2
	};

	public static FuzzingCoefficients rewardCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = TIER_XOR1,
		xor2 = TIER_XOR2
	};

	private AchievementTierConfig m_config;

	private FuzzedInt m_currentAmount;

	private FuzzedInt m_rewardClaimed;

	private Achievement m_achievement;

	/// <summary>
	/// Set once the unlock has been sent, so SocialNetworkMgr is not called again. It is not saved,
	/// so a new instance sends the unlock again.
	/// </summary>
	private bool m_alreadyUnlocked;

	public AchievementTier(AchievementTierConfig config, Achievement achievement)
	{
		m_config = config;
		m_achievement = achievement;
		m_currentAmount = FuzzedInt.Create(ref amountCoefficients, 0);
		m_rewardClaimed = FuzzedInt.Create(ref rewardCoefficients, 0);
	}

	public void Update(TagEnum lifetimeStat)
	{
		m_currentAmount = FuzzedInt.Create(ref amountCoefficients, Main.GetInstance().pm.GetLifetimeQuestStat(lifetimeStat));
		if (!m_alreadyUnlocked && IsComplete())
		{
			m_alreadyUnlocked = true;
			SocialNetworkMgr.instance.UnlockAchievement(m_config.achievementId);
		}
	}

	public int GetTotalAmount()
	{
		return m_config.amount;
	}

	public string GetDescription()
	{
		return string.Format(LocMgr.instance.Get(m_config.descriptionID), NumericFormatter.ToDelimitedString(m_config.amount));
	}

	public int GetCurrentAmount()
	{
		return m_currentAmount.Get(ref amountCoefficients);
	}

	public AchievementTierConfig GetConfig()
	{
		return m_config;
	}

	public int GetRemainingAmount()
	{
		return GetTotalAmount() - GetCurrentAmount();
	}

	/// <summary>
	/// God mode treats every tier as complete. A claimed tier stays complete even when its current
	/// amount is below the target.
	/// </summary>
	public bool IsComplete()
	{
		if (Main.godMode)
		{
			return true;
		}
		return GetRemainingAmount() <= 0 || RewardClaimed();
	}

	public List<DeltaConfig> GetRewards()
	{
		return m_config.persistentPlayerDeltas;
	}

	public bool CanClaimReward()
	{
		return IsComplete() && !RewardClaimed();
	}

	public bool RewardClaimed()
	{
		return m_rewardClaimed.Get(ref rewardCoefficients) > 0;
	}

	public string GetName()
	{
		return m_achievement.GetTitle() + "_" + m_config.number;
	}

	public void ClaimReward()
	{
		m_rewardClaimed = FuzzedInt.Create(ref rewardCoefficients, 1);
		foreach (DeltaConfig reward in GetRewards())
		{
			// Only the four currency tags send an earn event, with stock and cap read before
			// SimAdd so the event carries the pre-reward values. Every reward is still added.
			if (reward.tag == TagEnum.GOLD || reward.tag == TagEnum.FOOD || reward.tag == TagEnum.OIL || reward.tag == TagEnum.GEMS)
			{
				int quantityBefore = Main.GetInstance().pm.GetTotalStat(reward.tag);
				int maxQuantity = Main.GetInstance().pm.GetTotalMaxStat(reward.tag);
				Analytics.Platform.EarnEvent("complete", "progression", GetName(), reward.tag, reward.GetAmount(), reward.GetAmount(), 0, 0, 0, "achievement", m_config.number, 0, 1, quantityBefore, maxQuantity);
			}
			Main.GetInstance().pm.SimAdd(reward.tag, reward.GetAmount());
		}
		m_achievement.ResetTempCounter();
	}

	public int GetNumber()
	{
		return m_config.number;
	}

	public void Reset()
	{
		m_currentAmount = FuzzedInt.Create(ref amountCoefficients, 0);
		m_rewardClaimed = FuzzedInt.Create(ref rewardCoefficients, 0);
	}

	public object GetSaveData()
	{
		return new Dictionary<string, object>
		{
			["rewardClaimed"] = m_rewardClaimed.Get(ref rewardCoefficients) > 0
		};
	}

	public void LoadData(object obj)
	{
		if (obj != null)
		{
			Dictionary<string, object> data = obj as Dictionary<string, object>;
			// The boolean is stored as 1 or 0, and RewardClaimed treats any positive value as
			// claimed.
			m_rewardClaimed = FuzzedInt.Create(ref rewardCoefficients, (!(bool)data["rewardClaimed"]) ? 0 : 1);
		}
	}
}
