/// <summary>
/// The game's wrapper of the anti-cheat client that turns the server's seed into a login cookie.
/// The client is only in builds with XIGNCODE defined; without it there is no cookie.
/// </summary>
public static class XHelper
{
	public static string GetCookie(string seed)
	{
		DBG.Log("[XHelper] no anti-cheat client in this build; no cookie for seed " + seed, DBG.LogSeverity.WARN);
		return null;
	}
}
