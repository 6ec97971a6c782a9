using UnityEngine;

/// <summary>
/// The troop side of an entity: defending or attacking, where it heads, who summoned or leads it
/// and whether it may survive the battle.
/// </summary>
public class TroopHelper
{
	public bool isOnDefense;
	public bool attackMode;
	public bool hasTargetLocation;
	public Vector3 targetLocation;
	public EntityController target;
	public EntityController master;
	public EntityController creatingFactory;
	public int summoningEntity;
	public bool isMinionInReplay;
	public bool canSurvive;
}
