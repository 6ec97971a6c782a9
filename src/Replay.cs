using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A recorded battle: the starting world and both models (snapshots), the random seed and the
/// player's commands stamped with their fixed-update tick. Playback (Tick) executes each command
/// again on its tick.
/// </summary>
public class Replay
{
	/// <summary>
	/// The results of the recorded battle (BattleMgr.FillInReplaySummary).
	/// </summary>
	public class Summary
	{
		public int victoryCount;
		public int destroyedPercent;
		public bool townHallDestroyed;
		public int troopsDeployed;
		public int paratroopersDeployed;
		public int defendersCreated;
		public int generalsActivated;
		public int battleTicks;
	}

	public class Data
	{
		private List<KeyValuePair<int, IReplayCommand>> m_commands = new List<KeyValuePair<int, IReplayCommand>>();
		private List<Dictionary<string, object>> m_initialWorldObjects = new List<Dictionary<string, object>>();
		private Dictionary<string, object> m_attackerSnapshot;
		private Dictionary<string, object> m_defenderSnapshot;
		private PlayerModel m_attackerModel;
		private PlayerModel m_defenderModel;
		private int m_startingRandomSeed;
		private bool m_friendlyChallenge;

		public double originalBattleStartTime;
		/// <summary>
		/// Battle log lines (ReplayTester): "tick type details", in recording order.
		/// </summary>
		public List<string> battleLog = new List<string>();

		public Data(bool friendlyChallenge)
		{
			m_friendlyChallenge = friendlyChallenge;
		}

		/// <summary>
		/// The attacker as recorded, built from the snapshot on first use.
		/// </summary>
		public PlayerModel attackerModel
		{
			get
			{
				if (m_attackerModel == null && m_attackerSnapshot != null)
				{
					m_attackerModel = new PlayerModel();
					m_attackerModel.LoadData(m_attackerSnapshot);
				}
				return m_attackerModel;
			}
		}

		public PlayerModel defenderModel
		{
			get
			{
				if (m_defenderModel == null && m_defenderSnapshot != null)
				{
					m_defenderModel = new PlayerModel();
					m_defenderModel.LoadData(m_defenderSnapshot);
				}
				return m_defenderModel;
			}
		}

		public List<KeyValuePair<int, IReplayCommand>> commands
		{
			get { return m_commands; }
		}

		public List<Dictionary<string, object>> initialWorldObjects
		{
			get { return m_initialWorldObjects; }
		}

		public void AddCommand(IReplayCommand command, int tick)
		{
			m_commands.Add(new KeyValuePair<int, IReplayCommand>(tick, command));
		}

		public void SetInitialWorldObjects(ICollection<EntityController> worldObjects)
		{
			m_initialWorldObjects.Clear();
			foreach (EntityController ec in worldObjects)
			{
				m_initialWorldObjects.Add(Snapshot(Util.GameObjectToDictionary(ec)));
			}
		}

		public void SetAttackerModelSnapshot(Dictionary<string, object> snapshot)
		{
			m_attackerSnapshot = Snapshot(snapshot);
			m_attackerModel = null;
		}

		public void SetDefenderModelSnapshot(Dictionary<string, object> snapshot)
		{
			m_defenderSnapshot = Snapshot(snapshot);
			m_defenderModel = null;
		}

		/// <summary>
		/// A copy in the form the data has once stored (JSON), untouched by later changes.
		/// </summary>
		private static Dictionary<string, object> Snapshot(Dictionary<string, object> data)
		{
			return Util.JsonDeserialize<Dictionary<string, object>>(Util.JsonSerialize(data));
		}

		/// <summary>
		/// Mastery and museum are kept by the model snapshots.
		/// </summary>
		public void SetAttackerMasteryData(Dictionary<string, object> data)
		{
		}

		public void SetAttackerMuseumData(Dictionary<string, object> data)
		{
		}

		public void SetDefenderMasteryData(Dictionary<string, object> data)
		{
		}

		public void SetDefenderMuseumData(Dictionary<string, object> data)
		{
		}

		public void SetStartingRandomSeed(int seed)
		{
			m_startingRandomSeed = seed;
		}

		public int GetStartingRandomSeed()
		{
			return m_startingRandomSeed;
		}

		public double GetOriginalBattleStartTime()
		{
			return originalBattleStartTime;
		}

		public bool HasBattleLog()
		{
			return battleLog.Count > 0;
		}

		public bool IsFriendlyChallenge()
		{
			return m_friendlyChallenge;
		}
	}

	public PlayerID attacker;
	public PlayerID defender;
	public string m_replayUrl;
	public Summary summary = new Summary();
	public Data data;

	private int m_uniqueId = -1;
	private bool m_playingBack;
	private int m_nextCommand;
	private int m_lastTick = -1;

	/// <summary>
	/// Made when a live attack's world is set up; a battle recorded during a friendly battle is a
	/// friendly challenge.
	/// </summary>
	public Replay()
	{
		Main main = Main.GetInstance();
		data = new Data(main != null && main.GetCurrentPlayState() == Main.GamePlayState.Attack_Friendly_Battle);
	}

	/// <summary>
	/// When the recorded world was set up: the original battle start time.
	/// </summary>
	public double timeCreated
	{
		get { return data.originalBattleStartTime; }
		set { data.originalBattleStartTime = value; }
	}

	public void CreateUniqueId()
	{
		m_uniqueId = new Random().Next(1, int.MaxValue);
	}

	public int GetUniqueId()
	{
		return m_uniqueId;
	}

	/// <summary>
	/// Recording: a command has been recorded. Playback: a command has been replayed.
	/// </summary>
	public bool HasAttackStarted()
	{
		return m_playingBack ? m_nextCommand > 0 : data.commands.Count > 0;
	}

	/// <summary>
	/// Executes the commands recorded for this tick. A tick lower than the last one seen (a new
	/// world load restarts the count) starts the playback over.
	/// </summary>
	public void Tick(int tick)
	{
		if (!m_playingBack || tick < m_lastTick)
		{
			// Stable: commands of one tick keep their recording order.
			List<KeyValuePair<int, IReplayCommand>> sorted = data.commands.OrderBy(c => c.Key).ToList();
			data.commands.Clear();
			data.commands.AddRange(sorted);
			m_playingBack = true;
			m_nextCommand = 0;
		}
		m_lastTick = tick;

		List<KeyValuePair<int, IReplayCommand>> commands = data.commands;
		while (m_nextCommand < commands.Count && commands[m_nextCommand].Key <= tick)
		{
			IReplayCommand command = commands[m_nextCommand].Value;
			m_nextCommand++;
			command.Execute();
		}
	}
}
