using System;
using System.Diagnostics;

/// <summary>
/// Times a one-off step: logs its time when disposed and adds it to the PrintProfiler table.
/// </summary>
public class PrintProfileScope : IDisposable
{
	private string m_name;
	private long m_startTimestamp;

	public PrintProfileScope(string name)
	{
		m_name = name;
		m_startTimestamp = Stopwatch.GetTimestamp();
	}

	public void Dispose()
	{
		double milliseconds = PrintProfiler.MillisecondsSince(m_startTimestamp);
		PrintProfiler.Record(m_name, milliseconds);
		DBG.Log("[Profile] " + m_name + " took " + milliseconds.ToString("F1") + " ms", DBG.LogSeverity.INFO, DBG.Category.System);
	}
}
