/// <summary>
/// The museum's two wings: peace bonuses apply at home, war bonuses in world war battles.
/// </summary>
public enum MuseumWing
{
	PEACE,
	WAR
}
