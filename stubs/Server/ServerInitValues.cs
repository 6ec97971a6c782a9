// Stand-in for the maker's server/transport library's start-up settings (ServerInitValues). The
// in-process server needs no address; the values are kept as given.
public struct ServerInitValues
{
	public int apiVersion;
	public string baseURL;
	public string chatURL;
	public string appURLPrefix;
	public string wwURL;
	public string replayLogURL;
	public string appVersion;
	public string configVersion;
	public string buildHash;
	public string s3URL;
	public bool isToolServer;
	public PostAuthFunc auth_func;
}
