// Stand-in for the maker's file-transfer utility (CALLALIOTransferUtility), which downloads files from
// the content servers. There is no CDN and no network here: every download fails with an exception
// saying so.
using System;

public static class CALLALIOTransferUtility
{
	public enum Server
	{
		CDN
	}

	public static Response Download(string path, string localPath, Server server, int retries = 1, bool compressed = false)
	{
		Response response = new Response();
		response.Exception = new InvalidOperationException("No " + server + " here (no network): cannot download " + path);
		return response;
	}
}
