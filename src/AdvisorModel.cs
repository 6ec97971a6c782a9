/// <summary>
/// The advisor's session state. No tips are tracked, so a reset has nothing to clear.
/// </summary>
public class AdvisorModel
{
	public void Reset()
	{
	}
}
