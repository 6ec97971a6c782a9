/// <summary>
/// One battle in the attack and defence history: who attacked whom and when, and where its
/// replay is kept.
/// </summary>
public class AttackHistoryData
{
	public PlayerID attacker;
	public PlayerID attackee;
	public double attackTime;
	public bool isWorldWar;
	public int replayId;
	public string replayUrl;
	public int replayVer;
	public string gameDataVersion;
}
