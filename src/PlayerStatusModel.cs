using System;
using System.Collections.Generic;

/// <summary>
/// The server's view of a player's status: trophy rating, shield, and whether an attack on the
/// player is running.
/// </summary>
public class PlayerStatusModel
{
	public PlayerID playerId = new PlayerID();
	public double rating;
	public double shieldEndTime;
	public bool shieldHidden;
	public double currentAttackerTime;
	public bool isActuallyUnderAttack;

	/// <summary>
	/// Null data (no status stored yet) leaves the defaults.
	/// </summary>
	public void FromSerializable(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		object value;
		if (data.TryGetValue("rating", out value))
		{
			rating = Convert.ToDouble(value);
		}
		if (data.TryGetValue("shieldEndTime", out value))
		{
			shieldEndTime = Convert.ToDouble(value);
		}
		if (data.TryGetValue("shieldHidden", out value))
		{
			shieldHidden = Convert.ToBoolean(value);
		}
		if (data.TryGetValue("currentAttackerTime", out value))
		{
			currentAttackerTime = Convert.ToDouble(value);
		}
		if (data.TryGetValue("underAttack", out value))
		{
			isActuallyUnderAttack = Convert.ToBoolean(value);
		}
	}
}
