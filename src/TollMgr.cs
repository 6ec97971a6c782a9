/// <summary>
/// The toll collectors' manager, ticked with the simulation.
/// </summary>
public class TollMgr
{
	public static readonly TollMgr instance = new TollMgr();

	/// <summary>
	/// Nothing in the game gives the toll collectors work yet, so a tick has nothing to do.
	/// </summary>
	public void FixedUpdate()
	{
	}
}
