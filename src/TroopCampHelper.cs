/// <summary>
/// How a troop leaving a camp reaches its place in the formation.
/// </summary>
public class TroopCampHelper
{
	public enum MethodToFormation
	{
		MOVE
	}
}
