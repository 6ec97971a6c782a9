using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

/// <summary>
/// Adds up the timed scopes and samples by name (count, total, longest) and prints the table
/// with PrintProfileLog.
/// </summary>
public static class PrintProfiler
{
	private class Entry
	{
		public string name;
		public int count;
		public double totalMs;
		public double maxMs;
	}

	private static readonly object s_lock = new object();
	private static Dictionary<string, Entry> s_entries = new Dictionary<string, Entry>();
	private static List<Entry> s_order = new List<Entry>();

	public static void StaticInit()
	{
		lock (s_lock)
		{
			s_entries.Clear();
			s_order.Clear();
		}
	}

	/// <summary>
	/// A null name gives no sample, and ending it records nothing.
	/// </summary>
	public static PrintProfileSample BeginNamedSample(string name)
	{
		PrintProfileSample sample = new PrintProfileSample();
		if (name != null)
		{
			sample.name = name;
			sample.startTimestamp = Stopwatch.GetTimestamp();
		}
		return sample;
	}

	/// <summary>
	/// Records the sample and clears it, so ending it again records nothing.
	/// </summary>
	public static void EndNamedSample(ref PrintProfileSample sample)
	{
		if (sample.name != null)
		{
			Record(sample.name, MillisecondsSince(sample.startTimestamp));
		}
		sample = new PrintProfileSample();
	}

	public static double MillisecondsSince(long startTimestamp)
	{
		return (Stopwatch.GetTimestamp() - startTimestamp) * 1000.0 / Stopwatch.Frequency;
	}

	public static void Record(string name, double milliseconds)
	{
		lock (s_lock)
		{
			Entry entry;
			if (!s_entries.TryGetValue(name, out entry))
			{
				entry = new Entry { name = name };
				s_entries.Add(name, entry);
				s_order.Add(entry);
			}
			entry.count++;
			entry.totalMs += milliseconds;
			if (milliseconds > entry.maxMs)
			{
				entry.maxMs = milliseconds;
			}
		}
	}

	/// <summary>
	/// Logs one line per name in the order first recorded; clear starts the table anew.
	/// </summary>
	public static void PrintProfileLog(bool clear)
	{
		StringBuilder log = new StringBuilder("[Profile] name: count, total ms, longest ms");
		lock (s_lock)
		{
			foreach (Entry entry in s_order)
			{
				log.AppendFormat("\n{0}: {1}, {2:F1}, {3:F1}", entry.name, entry.count, entry.totalMs, entry.maxMs);
			}
			if (clear)
			{
				s_entries.Clear();
				s_order.Clear();
			}
		}
		DBG.Log(log.ToString(), DBG.LogSeverity.INFO, DBG.Category.System);
	}
}
