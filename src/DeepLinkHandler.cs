/// <summary>
/// Keeps the deep link the app was opened with until the login event has reported it.
/// </summary>
public class DeepLinkHandler
{
	private static DeepLinkHandler m_instance;

	public string deepLinkUrl = string.Empty;

	public static DeepLinkHandler GetInstance()
	{
		if (m_instance == null)
		{
			m_instance = new DeepLinkHandler();
		}
		return m_instance;
	}
}
