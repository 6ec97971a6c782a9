using System.Collections.Generic;

/// <summary>
/// One achievement: its tiers in config order, progressed from a lifetime stat of the player. A
/// streak achievement progresses from its temp counter (the streak since the last claim) and keeps
/// the longest streak seen in its permanent counter.
/// </summary>
public class Achievement
{
	private AchievementConfig m_config;

	public List<AchievementTier> tiers = new List<AchievementTier>();

	public Achievement(AchievementConfig config)
	{
		m_config = config;
		foreach (AchievementTierConfig tierConfig in config.tiers)
		{
			tiers.Add(new AchievementTier(tierConfig, this));
		}
	}

	public AchievementConfig GetConfig()
	{
		return m_config;
	}

	public string GetTitle()
	{
		return m_config.title;
	}

	public string GetDisplayTitle()
	{
		return LocMgr.instance.Get(m_config.displayTitle);
	}

	public bool GetIsStreak()
	{
		return m_config.isStreak;
	}

	public TagEnum GetLifetimeStat()
	{
		return m_config.lifetimeStat;
	}

	public TagEnum GetTempCounter()
	{
		return m_config.tempCounter;
	}

	public TagEnum GetPermanentCounter()
	{
		return m_config.permanentCounter;
	}

	/// <summary>
	/// The first tier whose reward is not claimed yet; the last tier once all are claimed.
	/// </summary>
	public AchievementTier GetCurrentTier()
	{
		foreach (AchievementTier tier in tiers)
		{
			if (!tier.RewardClaimed())
			{
				return tier;
			}
		}
		return tiers.Count > 0 ? tiers[tiers.Count - 1] : null;
	}

	public int GetNumTiersCompleted()
	{
		int num = 0;
		foreach (AchievementTier tier in tiers)
		{
			if (tier.IsComplete())
			{
				num++;
			}
		}
		return num;
	}

	public void Update()
	{
		TagEnum stat = m_config.lifetimeStat;
		if (m_config.isStreak)
		{
			PlayerModel pm = Main.GetInstance().pm;
			int streak = pm.GetLifetimeQuestStat(m_config.tempCounter);
			if (streak > pm.GetLifetimeQuestStat(m_config.permanentCounter))
			{
				pm.SetLifetimeQuestStat(m_config.permanentCounter, streak);
			}
			stat = m_config.tempCounter;
		}
		foreach (AchievementTier tier in tiers)
		{
			tier.Update(stat);
		}
	}

	/// <summary>
	/// Restarts the streak after a claim; achievements that are not streaks have no temp counter.
	/// </summary>
	public void ResetTempCounter()
	{
		if (m_config.isStreak)
		{
			QuestMgr.SetLifetimeStat(m_config.tempCounter, 0);
		}
	}

	public void Reset()
	{
		foreach (AchievementTier tier in tiers)
		{
			tier.Reset();
		}
	}

	/// <summary>
	/// The tiers' claim state keyed by tier number.
	/// </summary>
	public object GetSaveData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (AchievementTier tier in tiers)
		{
			data[tier.GetNumber().ToString()] = tier.GetSaveData();
		}
		return data;
	}

	public void LoadData(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		foreach (AchievementTier tier in tiers)
		{
			object tierData;
			data.TryGetValue(tier.GetNumber().ToString(), out tierData);
			tier.LoadData(tierData);
		}
	}
}
