/// <summary>
/// The help desk SDK's start and stop. There is no help desk here; both are logged.
/// </summary>
public static class HelpShiftController
{
	private static bool m_initialized = false;

	public static void Init()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		DBG.Log("[HelpShift] started");
	}

	public static void onApplicationQuit()
	{
		if (!m_initialized)
		{
			return;
		}
		m_initialized = false;
		DBG.Log("[HelpShift] stopped");
	}
}
