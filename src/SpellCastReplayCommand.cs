/// <summary>
/// A spell cast recorded in a battle; replaying casts it again at the same (rounded) point.
/// </summary>
public class SpellCastReplayCommand : IReplayCommand
{
	private SpellMgr.CastSpellConfig m_config;

	public SpellCastReplayCommand(SpellMgr.CastSpellConfig config)
	{
		m_config = config;
	}

	public void Execute()
	{
		Main.GetInstance().InternalCastQueuedSpellNow(m_config);
	}
}
