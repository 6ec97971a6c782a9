// Stand-in for the Dbat telemetry client (ElreVel.Dbat.Game.Dbat): the game logs named numeric
// stats and pumps the client every fixed update. Nothing leaves the process: a send moves the
// pending stats to the in-memory `sent` list and writes them to Debug.Log.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElreVel.Dbat.Game
{
	public static class Dbat
	{
		public struct Stat
		{
			public string name;
			public float value;
			/// <summary>The primary clock when the stat was logged.</summary>
			public float time;
		}

		/// <summary>Stats logged since the last send.</summary>
		public static readonly List<Stat> pending = new List<Stat>();
		/// <summary>Every stat sent so far, oldest first.</summary>
		public static readonly List<Stat> sent = new List<Stat>();
		public static float primaryTime = 0f;
		public static float secondaryTime = 0f;

		private static float m_lastSendTime = 0f;

		public static void UpdatePrimary(float time)
		{
			primaryTime = time;
		}

		public static void UpdateSecondary(float time)
		{
			secondaryTime = time;
		}

		public static void LogStat(string name, float value)
		{
			pending.Add(new Stat { name = name, value = value, time = primaryTime });
		}

		/// <summary>
		/// Sends the pending stats once sendIntervalMs have passed on the primary clock since the
		/// last send.
		/// </summary>
		public static void Update(int sendIntervalMs)
		{
			if (pending.Count == 0 || (primaryTime - m_lastSendTime) * 1000f < sendIntervalMs)
			{
				return;
			}
			m_lastSendTime = primaryTime;
			StringBuilder line = new StringBuilder("Dbat:");
			foreach (Stat stat in pending)
			{
				line.Append(' ').Append(stat.name).Append('=').Append(stat.value);
			}
			sent.AddRange(pending);
			pending.Clear();
			Debug.Log(line.ToString());
		}
	}
}
