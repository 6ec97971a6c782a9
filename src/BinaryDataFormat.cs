/// <summary>
/// How the body of a server post or response is encoded.
/// </summary>
public enum BinaryDataFormat
{
	Json,
	GzipJson
}
