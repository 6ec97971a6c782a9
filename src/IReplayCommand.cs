/// <summary>
/// One recorded player action of a battle; a replay executes it again on the fixed-update tick it
/// was recorded at.
/// </summary>
public interface IReplayCommand
{
	void Execute();
}
