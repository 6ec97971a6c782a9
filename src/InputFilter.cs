/// <summary>
/// Start-up hook of the input filter.
/// </summary>
public static class InputFilter
{
	private static bool m_initialized = false;

	public static void Init()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		DBG.Log("[InputFilter] initialized");
	}
}
