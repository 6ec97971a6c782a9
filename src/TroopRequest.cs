using UnityEngine;

/// <summary>
/// A troop to deploy on the next fixed update (Main.QueueTroopRequest).
/// </summary>
public class TroopRequest
{
	public TroopModel model;
	public Vector3 position;
	public EntityController master;
	public bool isDonated;
	public int summoningEntity;
}
