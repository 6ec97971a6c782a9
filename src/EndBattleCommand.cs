/// <summary>
/// The end of a recorded battle, written where combat ended; replaying it ends the battle there.
/// The recording writes (false, 0): a battle that ran to its end, with no reason code.
/// </summary>
public class EndBattleCommand : IReplayCommand
{
	private bool m_surrendered;
	private int m_reason;

	public EndBattleCommand(bool surrendered, int reason)
	{
		m_surrendered = surrendered;
		m_reason = reason;
	}

	public void Execute()
	{
		DBG.Log("Replay: battle ends (surrendered=" + m_surrendered + ", reason=" + m_reason + ")");
		Main.GetInstance().battleMgr.EndBattle();
	}
}
