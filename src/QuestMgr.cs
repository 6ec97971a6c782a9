using System;
using System.Collections.Generic;

/// <summary>
/// Quests counted from the player's lifetime stats, and the lifetime stat counters themselves
/// (kept on the player model and fed to the achievements that count them).
/// </summary>
public class QuestMgr
{
	/// <summary>
	/// &lt;quest id stat amount start end&gt; with &lt;delta&gt; reward children; start and end are
	/// unix seconds and only set on timed quests.
	/// </summary>
	public class QuestConfig
	{
		public string id;
		public TagEnum stat;
		public int amount;
		public double startTime;
		public double endTime;
		public List<DeltaConfig> rewards;

		public QuestConfig(BXmlNode node)
		{
			id = EntityConfig.ReadString(node, "id", string.Empty);
			stat = EntityConfig.ReadTag(node, "stat");
			amount = EntityConfig.ReadInt(node, "amount", 0);
			startTime = EntityConfig.ReadFloat(node, "start", 0f);
			endTime = EntityConfig.ReadFloat(node, "end", 0f);
			rewards = DeltaConfig.ReadAll(node);
		}
	}

	private class QuestState
	{
		public int baseline;
		public bool complete;
	}

	/// <summary>
	/// Seconds between two checks of the running quests.
	/// </summary>
	private const double UPDATE_INTERVAL = 1.0;

	private static QuestMgr m_instance;

	private List<QuestConfig> m_configs = new List<QuestConfig>();
	private Dictionary<string, QuestState> m_states = new Dictionary<string, QuestState>();
	private double m_nextUpdateTime;

	public static QuestMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new QuestMgr();
			}
			return m_instance;
		}
	}

	public static void AddLifetimeStat(TagEnum stat, int amount)
	{
		SetLifetimeStat(stat, Main.GetInstance().pm.GetLifetimeQuestStat(stat) + amount);
	}

	public static void SetLifetimeStat(TagEnum stat, int value)
	{
		Main.GetInstance().pm.SetLifetimeQuestStat(stat, value);
		if (AchievementMgr.instance != null)
		{
			AchievementMgr.instance.UpdateAchievementsByCounter(stat);
		}
	}

	public void Init(List<QuestConfig> quests)
	{
		m_configs = quests;
	}

	/// <summary>
	/// Starts every quest, counting from the player's current stats.
	/// </summary>
	public void Start()
	{
		m_states.Clear();
		foreach (QuestConfig quest in m_configs)
		{
			m_states[quest.id] = new QuestState { baseline = Main.GetInstance().pm.GetLifetimeQuestStat(quest.stat) };
		}
		StartUpdates();
	}

	/// <summary>
	/// The next Update checks the quests at once instead of waiting for the interval.
	/// </summary>
	public void StartUpdates()
	{
		m_nextUpdateTime = 0;
	}

	public void Update()
	{
		double now = Main.getUnwarpedTime();
		if (now < m_nextUpdateTime)
		{
			return;
		}
		m_nextUpdateTime = now + UPDATE_INTERVAL;
		foreach (QuestConfig quest in m_configs)
		{
			QuestState state;
			if (m_states.TryGetValue(quest.id, out state) && !state.complete
				&& Main.GetInstance().pm.GetLifetimeQuestStat(quest.stat) - state.baseline >= quest.amount)
			{
				state.complete = true;
			}
		}
	}

	public void Reset()
	{
		m_states.Clear();
	}

	public object GetSaveData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (KeyValuePair<string, QuestState> state in m_states)
		{
			data[state.Key] = new Dictionary<string, object>
			{
				["baseline"] = state.Value.baseline,
				["complete"] = state.Value.complete
			};
		}
		return data;
	}

	/// <summary>
	/// Null data (no saved quests) leaves the quests as they are.
	/// </summary>
	public void LoadData(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> entry in data)
		{
			Dictionary<string, object> saved = entry.Value as Dictionary<string, object>;
			if (saved != null)
			{
				m_states[entry.Key] = new QuestState
				{
					baseline = Convert.ToInt32(saved["baseline"]),
					complete = Convert.ToBoolean(saved["complete"])
				};
			}
		}
	}
}
