// Stand-in for the maker's server/transport library's blob descriptor (BlobDesc): one stored blob,
// named by player, type and key.
public class BlobDesc
{
	/// <summary>
	/// The save version the library stamps on what it stores, set once at start-up.
	/// </summary>
	public static int saveVersion;

	public int PlayerId;
	public string PlayerName;
	public string BlobType;
	public int BlobKey;
	public string Data;

	public static void StaticInit(int version)
	{
		saveVersion = version;
	}
}
