using System.Collections.Generic;

/// <summary>
/// The advisor's memory of which tips it has given this session.
/// </summary>
public class AdvisorModel
{
	private HashSet<string> m_tipsGiven = new HashSet<string>();

	public void Reset()
	{
		m_tipsGiven.Clear();
	}
}
