/// <summary>
/// Moves the player into the league the server ranked them in; the move is applied to the player
/// model and saved on the next fixed update.
/// </summary>
public class LeagueMgr
{
	private static LeagueMgr m_instance;

	private PlayerModel.League m_pendingJoin;

	public static LeagueMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new LeagueMgr();
			}
			return m_instance;
		}
	}

	public void JoinLeague(int leagueId, int division, int season)
	{
		m_pendingJoin = new PlayerModel.League { id = leagueId, division = division, season = season };
	}

	public void FixedUpdate()
	{
		if (m_pendingJoin == null || Main.GetInstance().pm == null)
		{
			return;
		}
		Main.GetInstance().pm.SetLeague(m_pendingJoin.id, m_pendingJoin.division, m_pendingJoin.season);
		m_pendingJoin = null;
		Main.GetInstance().SavePlayerModel();
	}

	/// <summary>
	/// A league id of -1 means no league.
	/// </summary>
	public bool IsInLeague()
	{
		return Main.GetInstance().pm.GetLeague().id != -1;
	}

	public void Reset()
	{
		m_pendingJoin = null;
	}
}
