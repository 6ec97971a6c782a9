// Stand-in for the Dbat telemetry client's scope timer (ElreVel.Dbat.Game): logs, when disposed,
// the real time the scope took (in seconds, times scale) as a Dbat stat.
using System;
using System.Diagnostics;

namespace ElreVel.Dbat.Game
{
	public class DbatLogStatDurationOfScope<T> : IDisposable where T : IConvertible
	{
		private readonly string m_name;
		private readonly float m_scale;
		private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

		public DbatLogStatDurationOfScope(string name, T scale)
		{
			m_name = name;
			m_scale = Convert.ToSingle(scale);
		}

		public void Dispose()
		{
			Dbat.LogStat(m_name, (float)m_stopwatch.Elapsed.TotalSeconds * m_scale);
		}
	}
}
