/// <summary>
/// An alliance as a player model sees it: id, name, crest and the level its perks apply at.
/// </summary>
public class Clan2
{
	public int id = -1;
	public string name = string.Empty;
	public string crestIcon = string.Empty;
	public int level;
}
