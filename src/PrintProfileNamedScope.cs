using System;

/// <summary>
/// A PrintProfiler named sample over a using block: added to the table only, not logged.
/// </summary>
public class PrintProfileNamedScope : IDisposable
{
	private PrintProfileSample m_sample;

	public PrintProfileNamedScope(string name)
	{
		m_sample = PrintProfiler.BeginNamedSample(name);
	}

	public void Dispose()
	{
		PrintProfiler.EndNamedSample(ref m_sample);
	}
}
