/// <summary>
/// The pick-shaped button shown over an entity when it has something to collect or refill.
/// </summary>
public class GuitarPick
{
	public enum Icon
	{
		RearmTrap,
		Vault,
		Event_Ninja_Camp
	}
}
