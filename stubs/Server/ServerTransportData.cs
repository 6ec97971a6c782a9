// Stand-in for the maker's server/transport library's per-request record (ServerTransportData):
// whether the request succeeded and whether it carries the server auth data.
public class ServerTransportData
{
	public bool Success;
	public bool SendsCALLALIOServerAuthData;
}
