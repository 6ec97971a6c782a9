/// <summary>
/// A group of troops of one type, level and nation. summoningEntity 0 means not summoned, and
/// masterBattleId -1 means no master.
/// </summary>
public class TroopModel
{
	public TagEnum troopType;
	public int level;
	public TagEnum nation;
	public int numTroops;
	public int summoningEntity;
	public int masterBattleId;
	public bool isMinionInReplay;

	public TroopModel(TagEnum troopType, int level, TagEnum nation, int numTroops, int summoningEntity, int masterBattleId)
	{
		this.troopType = troopType;
		this.level = level;
		this.nation = nation;
		this.numTroops = numTroops;
		this.summoningEntity = summoningEntity;
		this.masterBattleId = masterBattleId;
	}
}
