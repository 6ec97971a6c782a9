// Stand-in for the maker's server/transport library client (ServerNXMREST). It talks to the
// in-process game server (InProcessGameServer) instead of a network: a call takes effect on the
// server when it is sent, and its answer is queued and delivered from Update on a later frame.
// Object writes without a callback are batched until FlushAllBatches.
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class ServerNXMREST
{
	public enum BatchType
	{
		NONE,
		OBJECTS
	}

	private class Answer
	{
		public Action deliver;
		public long sentTimestamp;
		public int sentFrame;
	}

	private const int LATENCY_SAMPLES = 32;

	private InProcessGameServer m_server;
	private bool m_closed;
	private int m_loggedInUserId = -1;

	private List<Answer> m_answers = new List<Answer>();
	// Batched object writes; a BlobDesc with null Data is a delete.
	private List<BlobDesc> m_objectBatch = new List<BlobDesc>();
	private bool m_batchesFlushedThisTick;

	private List<long> m_latencies = new List<long>();
	private long m_lastResponseMillis;
	private long m_serverTimeAtLastResponse = -1;
	private long m_timestampAtLastResponse;
	private string m_errorType = string.Empty;
	private string m_errorLog = string.Empty;

	public void Init(ServerInitValues initValues)
	{
		m_server = InProcessGameServer.instance;
		m_closed = false;
	}

	/// <summary>
	/// Delivers the answers to calls made in earlier frames, in call order.
	/// </summary>
	public void Update()
	{
		int frame = UnityEngine.Time.frameCount;
		List<Answer> due = m_answers.FindAll(answer => answer.sentFrame < frame);
		if (due.Count == 0)
		{
			return;
		}
		m_answers.RemoveAll(answer => answer.sentFrame < frame);
		foreach (Answer answer in due)
		{
			m_lastResponseMillis = MillisSince(answer.sentTimestamp);
			m_latencies.Add(m_lastResponseMillis);
			if (m_latencies.Count > LATENCY_SAMPLES)
			{
				m_latencies.RemoveAt(0);
			}
			m_serverTimeAtLastResponse = m_server.NowMillis();
			m_timestampAtLastResponse = Stopwatch.GetTimestamp();
			// A failing callback is logged, as the engine would, and the other answers still go.
			try
			{
				answer.deliver();
			}
			catch (Exception e)
			{
				DBG.Log("[Server] answer callback failed: " + e, DBG.LogSeverity.ERROR, DBG.Category.Server);
			}
		}
	}

	public void Close()
	{
		FlushAllBatches(BatchType.NONE);
		m_answers.Clear();
		m_closed = true;
	}

	/// <summary>
	/// Drops the answers not yet delivered and the batched writes not yet flushed.
	/// </summary>
	public void ResetTransport()
	{
		m_answers.Clear();
		m_objectBatch.Clear();
		m_closed = false;
	}

	#region Batches
	public void FlushAllBatches(BatchType type)
	{
		if (!CanSend("FlushAllBatches"))
		{
			return;
		}
		foreach (BlobDesc desc in m_objectBatch)
		{
			if (desc.Data == null)
			{
				m_server.DeleteObject(desc.PlayerId, desc.BlobKey);
			}
			else
			{
				m_server.PutObject(desc.PlayerId, desc.BlobKey, desc.Data);
			}
		}
		m_objectBatch.Clear();
		m_batchesFlushedThisTick = true;
	}

	public bool HaveBatchesBeenFlushedThisTick()
	{
		return m_batchesFlushedThisTick;
	}

	public void ResetBatchesFlushedThisTick()
	{
		m_batchesFlushedThisTick = false;
	}

	/// <summary>
	/// Drops batched writes for players other than the one logged in (e.g. a defender's objects).
	/// </summary>
	public void CleanNonPlayerBatches()
	{
		m_objectBatch.RemoveAll(desc => desc.PlayerId != m_loggedInUserId);
	}
	#endregion

	#region Transport state
	/// <summary>
	/// Seconds the oldest undelivered answer has waited.
	/// </summary>
	public double GetCPUTimeBehind()
	{
		return m_answers.Count == 0 ? 0.0 : MillisSince(m_answers[0].sentTimestamp) / 1000.0;
	}

	public int GetQueueSize()
	{
		return m_answers.Count + m_objectBatch.Count;
	}

	/// <summary>
	/// Median round trip in milliseconds of the recent answers; 0 before any.
	/// </summary>
	public long GetMedianLatency()
	{
		if (m_latencies.Count == 0)
		{
			return 0;
		}
		List<long> sorted = new List<long>(m_latencies);
		sorted.Sort();
		return sorted[sorted.Count / 2];
	}

	public long GetLastResponseTimeMilliseconds()
	{
		return m_lastResponseMillis;
	}

	/// <summary>
	/// Seconds between the server clock now and the server time the client expects from the last
	/// answer plus the local time since; 0 before any answer.
	/// </summary>
	public double GetSyncDelta()
	{
		if (m_serverTimeAtLastResponse < 0)
		{
			return 0.0;
		}
		long expected = m_serverTimeAtLastResponse + MillisSince(m_timestampAtLastResponse);
		return Math.Abs(m_server.NowMillis() - expected) / 1000.0;
	}

	public string GetErrorType()
	{
		return m_errorType;
	}

	public string GetErrorLog()
	{
		return m_errorLog;
	}

	public string GetServerName()
	{
		return m_server != null ? m_server.name : string.Empty;
	}
	#endregion

	#region Login
	public void GetXigncodeSeed(Action<string> callback)
	{
		if (!CanSend("GetXigncodeSeed"))
		{
			return;
		}
		string seed = new Random().Next().ToString();
		Queue(() => callback(seed));
	}

	/// <summary>
	/// Finds the user by id, then by device, or creates it, and answers on a later frame with its
	/// blobs and objects.
	/// </summary>
	public void SingleLogin(int userId, string deviceId, int appVersionMajor, int configVersion, string hash, long seed,
		int hashVersion, string bucket, string bundlesBranch, string platform, string compression, string quality,
		string reserved, string language, int locVersion, string analyticsKey, string xcCookie, string overrideConfig,
		Action<int, Dictionary<string, object>> callback)
	{
		if (!CanSend("SingleLogin"))
		{
			return;
		}
		if (appVersionMajor < m_server.minimumClientVersion)
		{
			Queue(() => callback(310, null));
			return;
		}

		FlushAllBatches(BatchType.OBJECTS);
		Dictionary<string, object> data = new Dictionary<string, object>();
		InProcessGameServer.User user = m_server.GetUser(userId);
		bool newUser = false;
		if (user == null)
		{
			user = m_server.FindUserByDevice(deviceId);
			if (user != null)
			{
				data["recovered_from_device_id"] = true;
			}
			else
			{
				user = m_server.CreateUser(deviceId);
				newUser = true;
			}
		}

		long now = m_server.NowMillis();
		data["userId"] = user.id;
		data["server"] = m_server.name;
		data["new_user"] = newUser;
		data["minor_version"] = m_server.configMinorVersion;
		data["time"] = now;
		if (user.lastSyncMillis > 0)
		{
			data["timeSinceLastSyncMillis"] = now - user.lastSyncMillis;
		}
		user.lastSyncMillis = now;

		AddBlobs(user, data);

		m_loggedInUserId = user.id;
		Queue(() => callback(200, data));
	}

	/// <summary>
	/// Another player's saved game, for an attack or a visit: "userId" and "blobs" as at login;
	/// null when the server has no saved game for the player.
	/// </summary>
	public void GetPlayerData(PlayerID id, Action<Dictionary<string, object>> callback)
	{
		if (!CanSend("GetPlayerData"))
		{
			return;
		}
		FlushAllBatches(BatchType.OBJECTS);
		InProcessGameServer.User user = m_server.GetUser(id.id);
		Dictionary<string, object> data = null;
		if (user != null)
		{
			data = new Dictionary<string, object>();
			data["userId"] = user.id;
			if (!AddBlobs(user, data))
			{
				data = null;
			}
		}
		Queue(() => callback(data));
	}

	/// <summary>
	/// Adds "blobs" (each blob's JSON text, and "objects": JSON text of uniqueId -> object JSON
	/// text). Without a model blob there is no saved game and nothing is added.
	/// </summary>
	private bool AddBlobs(InProcessGameServer.User user, Dictionary<string, object> data)
	{
		if (!user.blobs.ContainsKey(ServerDataTransferNXMREST.BlobTypeToServerString(Player.PlayerBlobType.Model)))
		{
			return false;
		}
		Dictionary<string, object> blobs = new Dictionary<string, object>();
		foreach (KeyValuePair<string, string> blob in user.blobs)
		{
			blobs[blob.Key] = blob.Value;
		}
		blobs[ServerDataTransferNXMREST.OBJECTS] = Util.JsonSerialize(m_server.GetObjects(user.id));
		data["blobs"] = blobs;
		return true;
	}

	public void GetLeagueRankingData(Action<Dictionary<string, object>> callback)
	{
		if (!CanSend("GetLeagueRankingData"))
		{
			return;
		}
		Dictionary<string, object> rankings = m_server.leagueRankingData;
		Queue(() => callback(rankings));
	}

	public void ApproveNotifications(int playerId)
	{
		InProcessGameServer.User user = KnownUser(playerId, "ApproveNotifications");
		if (user != null)
		{
			user.notificationsApproved = true;
		}
	}
	#endregion

	#region Blobs
	public void UpdatePlayerBlob(PlayerID id, Player.PlayerBlobType type, object data, Action callback)
	{
		if (KnownUser(id.id, "UpdatePlayerBlob") == null)
		{
			return;
		}
		m_server.SetBlob(id.id, ServerDataTransferNXMREST.BlobTypeToServerString(type), Util.JsonSerialize(data));
		Queue(callback);
	}

	/// <summary>
	/// Gathers the campaign data itself from the game's campaign manager.
	/// </summary>
	public void UpdatePlayerCampaignBlob(PlayerID id, Action callback)
	{
		UpdatePlayerBlob(id, Player.PlayerBlobType.Campaign, Main.GetInstance().campaignMgr.GetSaveObject(), callback);
	}

	/// <summary>
	/// Gathers the model, quest, achievement and campaign data itself from the game.
	/// </summary>
	public void UpdatePlayerBlobs(PlayerID id, Action callback)
	{
		if (KnownUser(id.id, "UpdatePlayerBlobs") == null)
		{
			return;
		}
		Main main = Main.GetInstance();
		SetBlob(id, Player.PlayerBlobType.Model, main.pm.GetSaveData(true, false));
		SetBlob(id, Player.PlayerBlobType.Quest, QuestMgr.instance.GetSaveData());
		SetBlob(id, Player.PlayerBlobType.Achievement, AchievementMgr.instance.GetSaveObject());
		SetBlob(id, Player.PlayerBlobType.Campaign, main.campaignMgr.GetSaveObject());
		Queue(callback);
	}

	/// <summary>
	/// The first save of a new player's blobs; the same data as UpdatePlayerBlobs.
	/// </summary>
	public void InsertPlayerBlobs(PlayerID id, Action callback)
	{
		UpdatePlayerBlobs(id, callback);
	}

	private void SetBlob(PlayerID id, Player.PlayerBlobType type, object data)
	{
		m_server.SetBlob(id.id, ServerDataTransferNXMREST.BlobTypeToServerString(type), Util.JsonSerialize(data));
	}
	#endregion

	#region Game objects
	public void InsertGameObject(EntityController go)
	{
		BatchObject(go.pm.id, go);
	}

	public void InsertGameObjectsOfPlayer(PlayerID id, IEnumerable<EntityController> gos)
	{
		foreach (EntityController go in gos)
		{
			BatchObject(id, go);
		}
	}

	public void UpdateGameObjectsOfPlayer(PlayerID id, IEnumerable<EntityController> gos)
	{
		InsertGameObjectsOfPlayer(id, gos);
	}

	public void UpdateGameObject(EntityController go, Action OnComplete)
	{
		if (KnownUser(go.pm.id.id, "UpdateGameObject") == null)
		{
			return;
		}
		m_server.PutObject(go.pm.id.id, go.uniqueId, ObjectJson(go));
		if (OnComplete != null)
		{
			Queue(OnComplete);
		}
	}

	/// <summary>
	/// Answers with the object's server id ("id") and the server time ("now").
	/// </summary>
	public void UpdateGameObjectAndGetData(EntityController go, Action<Dictionary<string, object>> OnComplete)
	{
		if (KnownUser(go.pm.id.id, "UpdateGameObjectAndGetData") == null)
		{
			return;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["id"] = m_server.PutObject(go.pm.id.id, go.uniqueId, ObjectJson(go));
		data["now"] = m_server.NowMillis();
		Queue(() => OnComplete(data));
	}

	public void DeleteGameObject(EntityController go)
	{
		BlobDesc desc = new BlobDesc();
		desc.PlayerId = go.pm.id.id;
		desc.PlayerName = go.pm.id.name;
		desc.BlobType = ServerDataTransferNXMREST.OBJECTS;
		desc.BlobKey = go.uniqueId;
		m_objectBatch.Add(desc);
	}

	public void DeleteAllPlayerObjects(PlayerID id, Action callback)
	{
		if (KnownUser(id.id, "DeleteAllPlayerObjects") == null)
		{
			return;
		}
		m_objectBatch.RemoveAll(desc => desc.PlayerId == id.id);
		m_server.DeleteAllObjects(id.id);
		Queue(callback);
	}

	/// <summary>
	/// Replaces the player's model blob and all its objects.
	/// </summary>
	public void DeleteAndInsertEverything(PlayerID id, PlayerModel pm, IEnumerable<EntityController> gos)
	{
		if (KnownUser(id.id, "DeleteAndInsertEverything") == null)
		{
			return;
		}
		m_objectBatch.RemoveAll(desc => desc.PlayerId == id.id);
		m_server.DeleteAllObjects(id.id);
		SetBlob(id, Player.PlayerBlobType.Model, pm.GetSaveData(true, false));
		foreach (EntityController go in gos)
		{
			m_server.PutObject(id.id, go.uniqueId, ObjectJson(go));
		}
	}

	/// <summary>
	/// Answers with the stored objects, uniqueId -> JSON text of the object (the same form as the
	/// login's "objects" blob).
	/// </summary>
	public void GetPlayerGameObjectsFromPersistence(PlayerID id, PlayerModel pm, Action<Dictionary<string, object>> callback)
	{
		if (KnownUser(id.id, "GetPlayerGameObjectsFromPersistence") == null)
		{
			return;
		}
		FlushAllBatches(BatchType.OBJECTS);
		Dictionary<string, object> objects = m_server.GetObjects(id.id);
		Queue(() => callback(objects));
	}

	private void BatchObject(PlayerID id, EntityController go)
	{
		BlobDesc desc = new BlobDesc();
		desc.PlayerId = id.id;
		desc.PlayerName = id.name;
		desc.BlobType = ServerDataTransferNXMREST.OBJECTS;
		desc.BlobKey = go.uniqueId;
		desc.Data = ObjectJson(go);
		m_objectBatch.Add(desc);
	}

	private static string ObjectJson(EntityController go)
	{
		return Util.JsonSerialize(Util.GameObjectToDictionary(go), SerializationSettings.all);
	}
	#endregion

	#region Attack history
	/// <summary>
	/// Stores the battle and its replay; answers with "replayUrl", the replay's key in the store.
	/// </summary>
	public void InsertAttackHistory(PlayerID id, AttackHistoryData ahd, Replay replay, Action<Dictionary<string, object>> callback)
	{
		if (KnownUser(id.id, "InsertAttackHistory") == null)
		{
			return;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["replayUrl"] = m_server.AddAttackHistory(ahd, replay);
		Queue(() => callback(data));
	}

	public void LoadFullAttackHistory(PlayerID id, Action<List<AttackHistoryData>> callback)
	{
		if (!CanSend("LoadFullAttackHistory"))
		{
			return;
		}
		List<AttackHistoryData> history = m_server.GetAttackHistory(id.id);
		Queue(() => callback(history));
	}
	#endregion

	private void Queue(Action deliver)
	{
		Answer answer = new Answer();
		answer.deliver = deliver;
		answer.sentTimestamp = Stopwatch.GetTimestamp();
		answer.sentFrame = UnityEngine.Time.frameCount;
		m_answers.Add(answer);
	}

	private bool CanSend(string call)
	{
		if (m_server == null || m_closed)
		{
			SetError("not_connected", call + ": the transport is not initialised or is closed");
			return false;
		}
		return true;
	}

	private InProcessGameServer.User KnownUser(int userId, string call)
	{
		if (!CanSend(call))
		{
			return null;
		}
		InProcessGameServer.User user = m_server.GetUser(userId);
		if (user == null)
		{
			SetError("unknown_user", call + ": the server has no user " + userId);
			return null;
		}
		if (user.id == m_loggedInUserId)
		{
			user.lastSyncMillis = m_server.NowMillis();
		}
		return user;
	}

	private void SetError(string type, string log)
	{
		m_errorType = type;
		m_errorLog = log;
		DBG.Log("[Server] " + log, DBG.LogSeverity.WARN, DBG.Category.Server);
	}

	private static long MillisSince(long timestamp)
	{
		return (Stopwatch.GetTimestamp() - timestamp) * 1000 / Stopwatch.Frequency;
	}
}
