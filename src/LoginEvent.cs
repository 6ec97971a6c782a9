/// <summary>
/// A login; LoginType names how the next login came about (install, soft reset), otherwise it is
/// a normal start.
/// </summary>
public class LoginEvent : Analytics.Event
{
	private const string NORMAL = "normal";

	private string m_loginType = NORMAL;

	public void LoginType(string loginType)
	{
		m_loginType = loginType;
	}

	public void Login(string deepLinkUrl)
	{
		Send("login", "type", m_loginType, "deepLink", deepLinkUrl);
		m_loginType = NORMAL;
	}
}
