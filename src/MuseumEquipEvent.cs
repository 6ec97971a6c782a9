public class MuseumEquipEvent : Analytics.Event
{
	public void Equip(Artifact artifact)
	{
		Send("museum_equip", "action", "equip", "artifact", artifact.id, "level", artifact.level);
	}

	/// <summary>
	/// The swap window logs an unequip for an empty exhibit too (null): artifact and level 0.
	/// </summary>
	public void Unequip(Artifact artifact)
	{
		Send("museum_equip", "action", "unequip", "artifact", (artifact != null) ? artifact.id : 0, "level", (artifact != null) ? artifact.level : 0);
	}
}
