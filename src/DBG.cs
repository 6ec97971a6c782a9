using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// The game's log. Each line goes, by its category's settings for its severity, to the engine
/// console (Debug), to the log file (through the file logger) and to the log server batch (only
/// while GlobalVars.WriteToSplunk is on). File lines are buffered and written on Update, so
/// any thread may log.
/// </summary>
public static class DBG
{
	public enum LogSeverity
	{
		INFO,
		WARN,
		ERROR,
		SEVERE
	}

	public enum Category
	{
		Main,
		Temp,
		System,
		Localization,
		Omniata,
		Server,
		IAP,
		Player
	}

	public struct DebugLogSettings
	{
		public bool ShouldLogToFile;
		public bool ShouldLogToOutput;
		public bool ShouldLogToServer;
	}

	/// <summary>
	/// What a show preference from the profile does to the console output of one severity:
	/// NONE hides it, NORMAL follows the category settings, ALL shows it for every category.
	/// </summary>
	private enum ShowMode
	{
		NONE,
		NORMAL,
		ALL
	}

	private const int MAX_EVENT_HISTORY = 32;
	/// <summary>Without Update the buffer keeps only this many lines, dropping the oldest.</summary>
	private const int MAX_BUFFERED_LINES = 10000;

	private static readonly object s_lock = new object();
	/// <summary>Per category: the settings for info, warning and error (error also serves SEVERE).</summary>
	private static Dictionary<Category, DebugLogSettings[]> s_settings = new Dictionary<Category, DebugLogSettings[]>();
	private static ShowMode[] s_show = { ShowMode.NORMAL, ShowMode.NORMAL, ShowMode.NORMAL };
	private static Action<string> s_fileLogger;
	private static List<string> s_fileLines = new List<string>();
	private static List<string> s_serverBatch = new List<string>();
	private static Queue<string> s_eventHistory = new Queue<string>();

	public static void StaticInit()
	{
		lock (s_lock)
		{
			s_settings.Clear();
			s_show = new ShowMode[] { ShowMode.NORMAL, ShowMode.NORMAL, ShowMode.NORMAL };
			s_fileLines.Clear();
			s_serverBatch.Clear();
			s_eventHistory.Clear();
		}
	}

	/// <summary>
	/// Logs exceptions of background tasks that nobody observed.
	/// </summary>
	public static void RegisterCallback()
	{
		TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
	}

	/// <summary>
	/// Also writes out what is still buffered, as this runs on close.
	/// </summary>
	public static void UnRegisterCallback()
	{
		TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
		Update();
	}

	public static void AddLogSetting(Category category, DebugLogSettings info, DebugLogSettings warn, DebugLogSettings error)
	{
		lock (s_lock)
		{
			s_settings[category] = new DebugLogSettings[] { info, warn, error };
		}
	}

	public static void SetShowInfo(string pref)
	{
		s_show[0] = ParseShowMode(pref);
	}

	public static void SetShowWarn(string pref)
	{
		s_show[1] = ParseShowMode(pref);
	}

	public static void SetShowError(string pref)
	{
		s_show[2] = ParseShowMode(pref);
	}

	public static void SetFileLogger(Action<string> fileLogger)
	{
		s_fileLogger = fileLogger;
	}

	/// <summary>
	/// Remembers a user action; the latest ones are written to the file with each SEVERE line.
	/// </summary>
	public static void AddEventHistory(string eventName)
	{
		lock (s_lock)
		{
			if (s_eventHistory.Count == MAX_EVENT_HISTORY)
			{
				s_eventHistory.Dequeue();
			}
			s_eventHistory.Enqueue(DateTime.UtcNow.ToString("HH:mm:ss") + " " + eventName);
		}
	}

	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			Log("Assertion failed: " + message + "\n" + Environment.StackTrace, LogSeverity.ERROR);
		}
	}

	/// <summary>
	/// A category without settings (Server) logs to the console, the file and the server batch.
	/// </summary>
	public static void Log(string message, LogSeverity severity = LogSeverity.INFO, Category category = Category.Main)
	{
		int slot = Math.Min((int)severity, 2);
		DebugLogSettings settings = new DebugLogSettings { ShouldLogToFile = true, ShouldLogToOutput = true, ShouldLogToServer = true };
		string line = "[" + severity + "][" + category + "] " + message;
		lock (s_lock)
		{
			DebugLogSettings[] categorySettings;
			if (s_settings.TryGetValue(category, out categorySettings))
			{
				settings = categorySettings[slot];
			}
			if (settings.ShouldLogToFile)
			{
				if (s_fileLines.Count >= MAX_BUFFERED_LINES)
				{
					s_fileLines.RemoveRange(0, MAX_BUFFERED_LINES / 2);
				}
				s_fileLines.Add(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line);
				if (severity == LogSeverity.SEVERE && s_eventHistory.Count > 0)
				{
					s_fileLines.Add("  recent events: " + string.Join(", ", s_eventHistory));
				}
			}
			if (settings.ShouldLogToServer && GlobalVars.WriteToSplunk)
			{
				s_serverBatch.Add(line);
			}
		}
		ShowMode show = s_show[slot];
		if (show == ShowMode.ALL || (show == ShowMode.NORMAL && settings.ShouldLogToOutput))
		{
			switch (severity)
			{
				case LogSeverity.INFO:
					UnityEngine.Debug.Log(line);
					break;
				case LogSeverity.WARN:
					UnityEngine.Debug.LogWarning(line);
					break;
				default:
					UnityEngine.Debug.LogError(line);
					break;
			}
		}
	}

	/// <summary>
	/// Writes the buffered lines to the file logger.
	/// </summary>
	public static void Update()
	{
		List<string> lines;
		lock (s_lock)
		{
			if (s_fileLines.Count == 0 || s_fileLogger == null)
			{
				return;
			}
			lines = s_fileLines;
			s_fileLines = new List<string>();
		}
		s_fileLogger(string.Join("\n", lines));
	}

	/// <summary>
	/// Hands the lines batched for the log server on. No log server is reached from here: the
	/// batch is written to the log file as one record.
	/// </summary>
	public static void ProcessSplunkBatch()
	{
		List<string> batch;
		lock (s_lock)
		{
			if (s_serverBatch.Count == 0)
			{
				return;
			}
			batch = s_serverBatch;
			s_serverBatch = new List<string>();
		}
		StringBuilder record = new StringBuilder("[Splunk batch of " + batch.Count + "]");
		foreach (string line in batch)
		{
			record.Append("\n  ").Append(line);
		}
		lock (s_lock)
		{
			s_fileLines.Add(record.ToString());
		}
	}

	private static ShowMode ParseShowMode(string pref)
	{
		ShowMode mode;
		return Enum.TryParse(pref, true, out mode) ? mode : ShowMode.NORMAL;
	}

	private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
	{
		Log("Unobserved task exception: " + args.Exception, LogSeverity.SEVERE);
	}
}
