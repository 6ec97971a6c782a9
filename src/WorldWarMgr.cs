using System.Collections.Generic;

/// <summary>
/// The alliance's world war: the enemy alliance and the bases ("dots") on the war map, as the
/// server last sent them.
/// </summary>
public class WorldWarMgr
{
	/// <summary>
	/// An alliance at war; info holds its id, name and level.
	/// </summary>
	public class WarAlliance
	{
		public Clan2 info = new Clan2();
	}

	private Dictionary<int, WorldWarDotData> m_dots = new Dictionary<int, WorldWarDotData>();
	private WarAlliance m_badAlliance = new WarAlliance();

	public void Init()
	{
		Reset();
	}

	public void Reset()
	{
		m_dots.Clear();
		m_badAlliance = new WarAlliance();
	}

	public GameConfig.WorldWarConfig GetConfig()
	{
		return Main.gameConfig.worldWarConfig;
	}

	/// <summary>
	/// The heartbeat would poll the war state; the stand-in server has no war channel, so there is
	/// nothing to poll.
	/// </summary>
	public void StartWorldWarHeartbeat()
	{
	}

	/// <summary>
	/// The stand-in server sends no war data (null), so what is known is kept.
	/// </summary>
	public void ServerLoadData(Dictionary<string, object> data)
	{
	}

	/// <summary>
	/// A player who leaves the alliance is in no war any more.
	/// </summary>
	public void LeaveAlliance()
	{
		Reset();
	}

	public void GoHomeFromWar()
	{
	}

	/// <summary>
	/// Null for a player with no base on the war map.
	/// </summary>
	public WorldWarDotData GetDot(int playerId)
	{
		WorldWarDotData dot;
		m_dots.TryGetValue(playerId, out dot);
		return dot;
	}

	public WarAlliance GetBadAlliance()
	{
		return m_badAlliance;
	}
}
