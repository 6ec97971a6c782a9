using UnityEngine;

public static class TroopAttackHelper
{
	/// <summary>
	/// The point a projectile leaves from: the attacker's position raised by the height offset
	/// (height is negative z).
	/// </summary>
	public static Vector3 GetProjectileStartingPos(Vector3 position, float heightOffset)
	{
		position.z -= heightOffset;
		return position;
	}
}
