using System;
using System.Diagnostics;
using ElreVel.Dbat.Game;

/// <summary>
/// Times a using block and adds it to the PrintProfiler table under "category/name". With
/// useHourglass the block has a budget of one frame at 30 fps; a block over it is reported to
/// the places the logging flags name.
/// </summary>
public class ScopeProfiler : IDisposable
{
	private const double BUDGET_MS = 1000.0 / 30.0;

	private string m_name;
	private ProfileCategory m_category;
	private bool m_useHourglass;
	private ProfileLoggingFlags m_flags;
	private long m_startTimestamp;

	public ScopeProfiler(string name, ProfileCategory category = ProfileCategory.General, bool useHourglass = false, ProfileLoggingFlags flags = ProfileLoggingFlags.None)
	{
		m_name = name;
		m_category = category;
		m_useHourglass = useHourglass;
		m_flags = flags;
		m_startTimestamp = Stopwatch.GetTimestamp();
	}

	public void Dispose()
	{
		double milliseconds = PrintProfiler.MillisecondsSince(m_startTimestamp);
		PrintProfiler.Record(m_category + "/" + m_name, milliseconds);
		if (!m_useHourglass || milliseconds <= BUDGET_MS)
		{
			return;
		}
		string message = "[Profile] " + m_name + " over budget: " + milliseconds.ToString("F1") + " ms";
		if ((m_flags & ProfileLoggingFlags.Dbat) != 0)
		{
			Dbat.LogStat("Profile/" + m_name, (float)milliseconds);
		}
		if ((m_flags & ProfileLoggingFlags.Unity) != 0)
		{
			UnityEngine.Debug.LogWarning(message);
		}
		if ((m_flags & ProfileLoggingFlags.Hud) != 0 && DebugTextDisplay.staticDebugLabel != null)
		{
			DebugTextDisplay.staticDebugLabel.text = message;
		}
	}
}
