using System.Collections.Generic;

/// <summary>
/// The quests that run only between their start and end time.
/// </summary>
public class TimedQuestMgr
{
	public static TimedQuestMgr instance;

	public void Init(List<QuestMgr.QuestConfig> quests)
	{
	}
}
