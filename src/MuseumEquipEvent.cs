public class MuseumEquipEvent : Analytics.Event
{
	public void Equip(Artifact artifact)
	{
		Send("museum_equip", "action", "equip", "artifact", artifact.id, "level", artifact.level);
	}

	public void Unequip(Artifact artifact)
	{
		Send("museum_equip", "action", "unequip", "artifact", artifact.id, "level", artifact.level);
	}
}
