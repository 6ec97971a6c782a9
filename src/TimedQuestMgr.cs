using System.Collections.Generic;

/// <summary>
/// The quests that run only between their start and end time.
/// </summary>
public class TimedQuestMgr
{
	public static TimedQuestMgr instance;

	private List<QuestMgr.QuestConfig> m_quests = new List<QuestMgr.QuestConfig>();

	public void Init(List<QuestMgr.QuestConfig> quests)
	{
		m_quests = quests;
	}
}
