/// <summary>
/// Start-up hook of the config layer; the configs themselves are read by GameConfig.
/// </summary>
public static class ConfigMgr
{
	private static bool m_initialized = false;

	public static void StaticInit()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		DBG.Log("[ConfigMgr] initialized");
	}
}
