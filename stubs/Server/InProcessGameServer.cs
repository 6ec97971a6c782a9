// Stand-in for the game's remote server, which the maker's transport library (ServerNXMREST) talks
// to: here it lives in-process and keeps its users, blobs, game objects and attack history in
// memory. It has no address and reaches no network.
using System;
using System.Collections.Generic;

public class InProcessGameServer
{
	public class StoredObject
	{
		public long serverId;
		public string json;
	}

	public class User
	{
		public int id;
		public string deviceId;
		public long lastSyncMillis;
		public bool notificationsApproved;
		// Blob server string (ServerDataTransferNXMREST.BlobTypeToServerString) -> JSON text.
		public Dictionary<string, string> blobs = new Dictionary<string, string>();
		// Entity uniqueId -> stored object.
		public Dictionary<int, StoredObject> objects = new Dictionary<int, StoredObject>();
	}

	public class HistoryEntry
	{
		public AttackHistoryData data;
		public Replay replay;
	}

	private static InProcessGameServer s_instance;

	public string name = "in_process_server";
	/// <summary>
	/// The config minor version this server publishes. It serves no config files, so it stays at
	/// the first version, the one a client without configs asks for, unless a host sets it.
	/// </summary>
	public int configMinorVersion = 1;
	/// <summary>
	/// Clients whose major version is below this get status 310 (outdated) at login.
	/// </summary>
	public int minimumClientVersion;
	/// <summary>
	/// Added to the wall clock to give the server clock; a host can move it to simulate a server
	/// time jump.
	/// </summary>
	public long clockOffsetMillis;
	/// <summary>
	/// League ranking data the server holds; null when it holds none.
	/// </summary>
	public Dictionary<string, object> leagueRankingData;

	public readonly Dictionary<int, User> users = new Dictionary<int, User>();
	public readonly List<HistoryEntry> attackHistory = new List<HistoryEntry>();

	private int m_nextUserId = 1;
	private long m_nextObjectId = 1;

	/// <summary>
	/// The one server every transport talks to; it outlives transports, so a later login finds
	/// what an earlier session stored.
	/// </summary>
	public static InProcessGameServer instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new InProcessGameServer();
			}
			return s_instance;
		}
	}

	public long NowMillis()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + clockOffsetMillis;
	}

	public User GetUser(int id)
	{
		User user;
		users.TryGetValue(id, out user);
		return user;
	}

	public User FindUserByDevice(string deviceId)
	{
		if (string.IsNullOrEmpty(deviceId))
		{
			return null;
		}
		foreach (User user in users.Values)
		{
			if (user.deviceId == deviceId)
			{
				return user;
			}
		}
		return null;
	}

	public User CreateUser(string deviceId)
	{
		User user = new User();
		user.id = m_nextUserId++;
		user.deviceId = deviceId;
		users[user.id] = user;
		return user;
	}

	public void SetBlob(int userId, string type, string json)
	{
		User user = GetUser(userId);
		if (user != null)
		{
			user.blobs[type] = json;
		}
	}

	public long PutObject(int userId, int uniqueId, string json)
	{
		User user = GetUser(userId);
		if (user == null)
		{
			return -1;
		}
		StoredObject stored;
		if (!user.objects.TryGetValue(uniqueId, out stored))
		{
			stored = new StoredObject();
			stored.serverId = m_nextObjectId++;
			user.objects[uniqueId] = stored;
		}
		stored.json = json;
		return stored.serverId;
	}

	public void DeleteObject(int userId, int uniqueId)
	{
		User user = GetUser(userId);
		if (user != null)
		{
			user.objects.Remove(uniqueId);
		}
	}

	public void DeleteAllObjects(int userId)
	{
		User user = GetUser(userId);
		if (user != null)
		{
			user.objects.Clear();
		}
	}

	/// <summary>
	/// The stored objects as the login blob carries them: uniqueId -> JSON text of the object.
	/// </summary>
	public Dictionary<string, object> GetObjects(int userId)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		User user = GetUser(userId);
		if (user != null)
		{
			foreach (KeyValuePair<int, StoredObject> entry in user.objects)
			{
				result[entry.Key.ToString()] = entry.Value.json;
			}
		}
		return result;
	}

	/// <summary>
	/// Stores a battle and its replay; the replay is kept under a key of this store, which is
	/// what the answer gives as its location.
	/// </summary>
	public string AddAttackHistory(AttackHistoryData data, Replay replay)
	{
		HistoryEntry entry = new HistoryEntry();
		entry.data = data;
		entry.replay = replay;
		attackHistory.Add(entry);
		return "replays/" + data.replayId;
	}

	public List<AttackHistoryData> GetAttackHistory(int playerId)
	{
		List<AttackHistoryData> result = new List<AttackHistoryData>();
		foreach (HistoryEntry entry in attackHistory)
		{
			if ((entry.data.attacker != null && entry.data.attacker.id == playerId) ||
				(entry.data.attackee != null && entry.data.attackee.id == playerId))
			{
				result.Add(entry.data);
			}
		}
		return result;
	}
}
