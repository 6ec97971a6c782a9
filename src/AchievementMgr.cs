/*
 * Holds the achievements built from config, plus an index from counter tags to the achievements
 * that depend on them, so a counter change updates only those achievements. Init clears and
 * rebuilds both collections and must run before the other methods. Save data is a dictionary keyed
 * by each achievement's title. Loading matches entries back by title and resets any achievement
 * that has no entry.
 */
using System.Collections.Generic;

public class AchievementMgr
{
	private static AchievementMgr m_instance;

	private Dictionary<TagEnum, List<Achievement>> m_achievementsByCounter;

	public List<Achievement> achievements;

	public AchievementMgr()
	{
		achievements = new List<Achievement>();
		m_achievementsByCounter = new Dictionary<TagEnum, List<Achievement>>(TagEnumComparer.Instance);
	}

	public static AchievementMgr instance
	{
		get
		{
			return m_instance;
		}
		set
		{
			m_instance = value;
		}
	}

	/// <summary>
	/// Does nothing for a counter that Init did not index any achievement under.
	/// </summary>
	public void UpdateAchievementsByCounter(TagEnum counter)
	{
		if (m_achievementsByCounter.ContainsKey(counter))
		{
			foreach (Achievement item in m_achievementsByCounter[counter])
			{
				item.Update();
			}
		}
	}

	public void Init(List<AchievementConfig> achConfigs)
	{
		achievements.Clear();
		m_achievementsByCounter.Clear();
		foreach (AchievementConfig achConfig in achConfigs)
		{
			Achievement achievement = new Achievement(achConfig);
			achievements.Add(achievement);
			// A non-streak achievement is indexed under its lifetime stat only. A streak
			// achievement is indexed under both its temp and permanent counters, so a change to
			// either one updates it.
			if (!achievement.GetIsStreak())
			{
				if (!m_achievementsByCounter.ContainsKey(achievement.GetLifetimeStat()))
				{
					m_achievementsByCounter[achievement.GetLifetimeStat()] = new List<Achievement>();
				}
				m_achievementsByCounter[achievement.GetLifetimeStat()].Add(achievement);
				continue;
			}
			if (!m_achievementsByCounter.ContainsKey(achievement.GetTempCounter()))
			{
				m_achievementsByCounter[achievement.GetTempCounter()] = new List<Achievement>();
			}
			m_achievementsByCounter[achievement.GetTempCounter()].Add(achievement);
			if (!m_achievementsByCounter.ContainsKey(achievement.GetPermanentCounter()))
			{
				m_achievementsByCounter[achievement.GetPermanentCounter()] = new List<Achievement>();
			}
			m_achievementsByCounter[achievement.GetPermanentCounter()].Add(achievement);
		}
	}

	public int GetNumCompleted()
	{
		int numCompleted = 0;
		foreach (Achievement achievement in achievements)
		{
			numCompleted += achievement.GetNumTiersCompleted();
		}
		return numCompleted;
	}

	/// <summary>
	/// Assumes three tiers per achievement; for example, 10 achievements give 30, which is compared
	/// against the completed-tier sum from GetNumCompleted.
	/// </summary>
	public int GetTotalAvailable()
	{
		return achievements.Count * 3;
	}

	public bool AchievementReadyToBeClaimed()
	{
		foreach (Achievement achievement in achievements)
		{
			foreach (AchievementTier tier in achievement.tiers)
			{
				if (tier.CanClaimReward())
				{
					return true;
				}
			}
		}
		return false;
	}

	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (Achievement achievement in achievements)
		{
			result[achievement.GetTitle()] = achievement.GetSaveData();
		}
		return result;
	}

	/// <summary>
	/// An achievement found in the saved data loads it and then calls Update, which refreshes its
	/// progress from the current stats.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> savedAchievements = obj as Dictionary<string, object>;
		if (obj == null)
		{
			return;
		}
		foreach (Achievement achievement in achievements)
		{
			if (savedAchievements.ContainsKey(achievement.GetTitle()))
			{
				achievement.LoadData(savedAchievements[achievement.GetTitle()]);
				achievement.Update();
			}
			else
			{
				achievement.Reset();
			}
		}
	}
}
