/// <summary>
/// Start-up hook of the sprite conversion layer; nothing is drawn here.
/// </summary>
public static class SpriteConversionMgr
{
	private static bool m_initialized = false;

	public static void StaticInit()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		DBG.Log("[SpriteConversionMgr] initialized");
	}
}
