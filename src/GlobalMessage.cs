/// <summary>
/// Short notices for the player ("saved", "on cooldown", ...); each one goes to the game log.
/// </summary>
public static class GlobalMessage
{
	public static void Add(string message)
	{
		DBG.Log("[GlobalMessage] " + message, DBG.LogSeverity.INFO);
	}
}
