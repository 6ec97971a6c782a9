using System.Collections.Generic;

/// <summary>
/// One player's base ("dot") on the world war map, with the coalitions defending it.
/// </summary>
public class WorldWarDotData
{
	public int playerId;
	public Dictionary<TagEnum, int> defensiveCoalitions = new Dictionary<TagEnum, int>();

	public Dictionary<TagEnum, int> GetDefensiveCoalitionsAndLevels()
	{
		return new Dictionary<TagEnum, int>(defensiveCoalitions);
	}
}
