// Stand-in for the maker's server/transport library's player-status calls (PlayerStatusQuery): a
// player's status record (attacks under way, shields...) is the PlayerStatusModel blob at the
// server, and a reset stores a fresh, empty record there.
using System;
using System.Collections.Generic;

public static class PlayerStatusQuery
{
	private static ServerNXMREST s_server;

	public static void SetServer(ServerNXMREST server)
	{
		s_server = server;
	}

	public static void Reset(PlayerID id)
	{
		s_server.UpdatePlayerBlob(id, Player.PlayerBlobType.PlayerStatusModel, new Dictionary<string, object>(), delegate { });
	}

	/// <summary>
	/// Resets the record and answers, on a later frame, with the model read from it.
	/// </summary>
	public static void FreshReset(PlayerID id, Action<PlayerStatusModel> callback)
	{
		Dictionary<string, object> record = new Dictionary<string, object>();
		s_server.UpdatePlayerBlob(id, Player.PlayerBlobType.PlayerStatusModel, record, delegate
		{
			PlayerStatusModel psm = new PlayerStatusModel();
			psm.playerId = id;
			psm.FromSerializable(record);
			callback(psm);
		});
	}
}
