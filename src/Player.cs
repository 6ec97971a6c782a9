using System;
using System.Collections.Generic;

/// <summary>
/// The logged-in account: its id, the status model the server keeps for it, and its lasting
/// download preferences.
/// </summary>
public class Player
{
	/// <summary>
	/// The blobs a player's saved state is split into on the server.
	/// </summary>
	public enum PlayerBlobType
	{
		Model,
		PlayerStatusModel,
		Achievement,
		Quest,
		Campaign
	}

	/// <summary>
	/// The local profile used while no player has logged in (the root profile).
	/// </summary>
	public const string NO_PLAYER_NAME = "default";

	private const string EVENT_LOC_KEY = "event_loc_bundles";

	public PlayerID id;

	private PlayerStatusModel m_statusModel;
	private bool m_preloadGranted;

	public string ServerIdString { get; private set; }

	public Player()
	{
		id = new PlayerID();
		ServerIdString = string.Empty;
	}

	/// <summary>
	/// Takes the id and the server logged in to, and the name, server and preload grant the login
	/// data carries.
	/// </summary>
	public void Init(int playerId, Dictionary<string, object> data)
	{
		id.id = playerId;
		ServerNXMREST server = Main.GetInstance().GetServer();
		ServerIdString = server != null ? server.GetServerName() : string.Empty;
		ReadLoginData(data);
	}

	private void ReadLoginData(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		object value;
		if (data.TryGetValue("name", out value) && value != null)
		{
			id.name = value.ToString();
		}
		if (data.TryGetValue("server", out value) && value != null)
		{
			ServerIdString = value.ToString();
		}
		if (data.TryGetValue("preloadGranted", out value))
		{
			m_preloadGranted = Convert.ToBoolean(value);
		}
	}

	/// <summary>
	/// Applies the login data once the player is synced.
	/// </summary>
	public void PlayerSyncCallback(Dictionary<string, object> data)
	{
		ReadLoginData(data);
	}

	/// <summary>
	/// Sends the player's blobs to the server for that user.
	/// </summary>
	public void Sync(int userId, bool force)
	{
		if (force || userId == id.id)
		{
			Main.GetInstance().GetServer().UpdatePlayerBlobs(id, delegate() { });
		}
	}

	public bool IsPreloadGranted()
	{
		return m_preloadGranted;
	}

	public bool IsEventLocBundlesGranted()
	{
		return IOUtil.ReadIntValueFromLocalProfile(EVENT_LOC_KEY, 0) > 0;
	}

	public void SetEventLocBundlesPermission(bool permission)
	{
		IOUtil.WriteIntValueToLocalProfile(EVENT_LOC_KEY, permission ? 1 : 0);
	}

	public PlayerStatusModel GetPlayerStatusModel()
	{
		return m_statusModel;
	}

	public void SetPlayerStatusModel(PlayerStatusModel psm)
	{
		m_statusModel = psm;
	}

	/// <summary>
	/// The status model given becomes the one the heartbeat keeps; the stand-in server has no
	/// status channel, so nothing is polled.
	/// </summary>
	public void StartPlayerStatusModelHeartbeat(PlayerStatusModel psm)
	{
		m_statusModel = psm;
	}
}
