using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The game's analytics wrapper. Events are built by the event classes (GetEvent) and by Platform,
/// queued, and dispatched by Platform.DispatchAnalyticsEvents (FlushAnalyticsTick). No analytics
/// service is here: dispatching records each event in the in-memory list "dispatched" and logs
/// it; nothing is sent anywhere. Platform.Flush saves the events not yet dispatched to disk
/// (pause, quit) and LoadAnalyticsEventsFromDisk queues them again on the next start.
/// </summary>
public class Analytics
{
	public class Entry
	{
		public string name;
		public Dictionary<string, object> fields;
		public DateTime time;
	}

	/// <summary>
	/// An event kind; one instance per kind (GetEvent). A kind that spans time (loading) is in
	/// progress from its start until it ends.
	/// </summary>
	public class Event
	{
		protected bool m_inProgress;

		public bool inProgress
		{
			get { return m_inProgress; }
		}

		public virtual void End()
		{
			m_inProgress = false;
		}

		protected static void Send(string name, params object[] fields)
		{
			Queue(name, fields);
		}
	}

	public static class Platform
	{
		/// <summary>
		/// The analytics service key sent with the login; no service is here, so there is none
		/// unless a host sets one.
		/// </summary>
		public static string apiKey = string.Empty;

		public static string GetAPIKey()
		{
			return apiKey;
		}

		public static void EarnEvent(string action, string category, string subcategory, TagEnum resource, int amount,
			int baseAmount, int bonusAmount, int boostAmount, int iapAmount, string source, int sourceLevel, int cost,
			int quantity, int balanceBefore, int balanceMax)
		{
			Queue("earn", "action", action, "category", category, "subcategory", subcategory,
				"resource", Tag.GetStringFromTag(resource), "amount", amount, "baseAmount", baseAmount,
				"bonusAmount", bonusAmount, "boostAmount", boostAmount, "iapAmount", iapAmount, "source", source,
				"sourceLevel", sourceLevel, "cost", cost, "quantity", quantity, "balanceBefore", balanceBefore,
				"balanceMax", balanceMax);
		}

		public static void SpendEvent(string action, string category, string subcategory, TagEnum currency, int amount,
			string item, int itemLevel, int quantity, int balanceBefore, int balanceMax, string detail = null)
		{
			Queue("spend", "action", action, "category", category, "subcategory", subcategory,
				"currency", Tag.GetStringFromTag(currency), "amount", amount, "item", item, "itemLevel", itemLevel,
				"quantity", quantity, "balanceBefore", balanceBefore, "balanceMax", balanceMax, "detail", detail);
		}

		public static void UserEvent(TagEnum change)
		{
			Queue("user", "change", Tag.GetStringFromTag(change));
		}

		public static void UidAssignedEvent()
		{
			Queue("uid_assigned", "userId", Main.GetInstance().GetUserId());
		}

		public static void BattleLoadEvent(string loadStat, string millis, string defenderId, int sequence)
		{
			Queue("battle_load", "stat", loadStat, "millis", millis, "defenderId", defenderId, "sequence", sequence);
		}

		/// <summary>
		/// Records (dispatches) every queued event.
		/// </summary>
		public static void DispatchAnalyticsEvents()
		{
			foreach (Entry entry in queue)
			{
				dispatched.Add(entry);
				DBG.Log("[Analytics] " + entry.name + " " + JsonConvert.SerializeObject(entry.fields), DBG.LogSeverity.INFO, DBG.Category.Omniata);
			}
			queue.Clear();
		}

		/// <summary>
		/// Saves the events not yet dispatched to disk, added to any saved before.
		/// </summary>
		public static void Flush()
		{
			if (queue.Count == 0)
			{
				return;
			}
			List<Entry> saved = ReadSaved();
			saved.AddRange(queue);
			File.WriteAllText(SavePath(), JsonConvert.SerializeObject(saved));
			queue.Clear();
		}

		public static void LoadAnalyticsEventsFromDisk()
		{
			List<Entry> saved = ReadSaved();
			File.Delete(SavePath());
			queue.InsertRange(0, saved);
		}

		private static List<Entry> ReadSaved()
		{
			string path = SavePath();
			if (!File.Exists(path))
			{
				return new List<Entry>();
			}
			return JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(path)) ?? new List<Entry>();
		}

		private static string SavePath()
		{
			return IOUtil.GetLocalFilePath("events.json", "Analytics");
		}
	}

	/// <summary>
	/// Built and not yet dispatched, oldest first.
	/// </summary>
	public static readonly List<Entry> queue = new List<Entry>();
	/// <summary>
	/// Dispatched (recorded), oldest first.
	/// </summary>
	public static readonly List<Entry> dispatched = new List<Entry>();

	private static Dictionary<Type, Event> s_events = new Dictionary<Type, Event>();

	public static T GetEvent<T>() where T : Event, new()
	{
		Event e;
		if (!s_events.TryGetValue(typeof(T), out e))
		{
			e = new T();
			s_events[typeof(T)] = e;
		}
		return (T)e;
	}

	public static bool IsInProgress<T>() where T : Event, new()
	{
		Event e;
		return s_events.TryGetValue(typeof(T), out e) && e.inProgress;
	}

	public static void EndAllEvents()
	{
		foreach (Event e in s_events.Values)
		{
			if (e.inProgress)
			{
				e.End();
			}
		}
	}

	/// <summary>
	/// Queues an event; fields are given as name, value pairs.
	/// </summary>
	private static void Queue(string name, params object[] fields)
	{
		Entry entry = new Entry();
		entry.name = name;
		entry.fields = new Dictionary<string, object>();
		for (int i = 0; i + 1 < fields.Length; i += 2)
		{
			entry.fields[(string)fields[i]] = fields[i + 1];
		}
		entry.time = DateTime.UtcNow;
		queue.Add(entry);
	}
}
