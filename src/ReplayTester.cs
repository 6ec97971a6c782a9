using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checks that a replay runs as the battle did. During a logged live battle it writes the battle
/// log into the replay being recorded (positions hash per tick, notable calls); during the replay
/// of such a battle it writes the same lines again and compares them, in order, with the recorded
/// ones.
/// </summary>
public class ReplayTester
{
	private Replay m_replay;
	private int m_checked;
	private int m_mismatches;
	private bool m_reported;

	public void RecordPositionHash()
	{
		int hash = 17;
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec == null)
			{
				continue;
			}
			Vector3 position = ec.isobody.position;
			unchecked
			{
				hash = hash * 31 + ec.uniqueId;
				hash = hash * 31 + Mathf.RoundToInt(position.x * 100f);
				hash = hash * 31 + Mathf.RoundToInt(position.y * 100f);
			}
		}
		Record("positions", hash.ToString());
	}

	public void RecordReplayCall(string eventType, string details)
	{
		Record(eventType, details);
	}

	/// <summary>
	/// Replay test mode: once every recorded line has been checked, reports the result once.
	/// </summary>
	public void Tick()
	{
		Main main = Main.GetInstance();
		Replay replay = main.GetReplay();
		if (!main.IsInReplay() || replay == null || replay != m_replay || m_reported)
		{
			return;
		}
		if (m_checked >= replay.data.battleLog.Count)
		{
			m_reported = true;
			DBG.Log("Replay test: " + m_checked + " log lines checked, " + m_mismatches + " mismatches",
				m_mismatches == 0 ? DBG.LogSeverity.INFO : DBG.LogSeverity.ERROR);
		}
	}

	private void Record(string eventType, string details)
	{
		Main main = Main.GetInstance();
		Replay replay = main.GetReplay();
		if (replay == null)
		{
			return;
		}
		string line = main.GetFixedUpdateCount() + " " + eventType + " " + details;
		if (!main.IsInReplay())
		{
			replay.data.battleLog.Add(line);
			return;
		}

		if (replay != m_replay)
		{
			m_replay = replay;
			m_checked = 0;
			m_mismatches = 0;
			m_reported = false;
		}
		List<string> log = replay.data.battleLog;
		if (m_checked < log.Count && log[m_checked] != line)
		{
			if (m_mismatches == 0)
			{
				DBG.Log("Replay differs from the battle: expected \"" + log[m_checked] + "\", got \"" + line + "\"", DBG.LogSeverity.WARN);
			}
			m_mismatches++;
		}
		m_checked++;
	}
}
