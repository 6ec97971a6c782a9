// Stand-in for the maker's server/transport library's blob naming (ServerDataTransferNXMREST): the
// server strings under which the player blobs are stored and sent back at login.
public static class ServerDataTransferNXMREST
{
	public const string OBJECTS = "objects";

	public static string BlobTypeToServerString(Player.PlayerBlobType type)
	{
		return type.ToString().ToLowerInvariant();
	}
}
