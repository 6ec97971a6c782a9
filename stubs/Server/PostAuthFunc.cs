// Stand-in for the maker's server/transport library's request-signing hook (PostAuthFunc): given a
// request URL, its transport data and body, it returns the URL to use.
public delegate string PostAuthFunc(string URLtoUse, ServerTransportData data, byte[] postData);
