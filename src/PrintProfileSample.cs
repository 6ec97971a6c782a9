/// <summary>
/// An open timing started by PrintProfiler.BeginNamedSample; the default value is no sample.
/// </summary>
public struct PrintProfileSample
{
	public string name;
	public long startTimestamp;
}
