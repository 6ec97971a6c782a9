// Stand-in for the maker's server/transport library's download result (Response): the body as
// bytes and text, or the exception that stopped the download.
using System;

public class Response
{
	public byte[] Data;
	public string Body;
	public Exception Exception;
}
