/*
 * Applies a no-troop zone from an entity's config when the entity enters the simulation: it passes
 * the zone size, the add/remove flag and the weight to the world, and hides the entity in
 * single-player attacks unless the config marks it visible.
 */
using UnityEngine;

public class TroopZoneHelper
{
	public EntityController ec = null;
	public TroopZoneHelperConfig config = null;

	public TroopZoneHelper (EntityController ec)
	{
		this.ec = ec;
		this.config = ec.c.troopZoneHelperConfig;
	}

	public void OnAddedToSimulation () {
		bool isAdding = config.isAddingNoTroopZone;
		Vector3 size = new Vector3(config.size, config.size, config.size);
		int weight = config.weight;

		// The full-map zone is moved to the origin first so the world registers it there.
		if (this.ec.entityId == TagEnum.full_map_no_troop_zone) {
			this.ec.ForcePosition (new Vector3(0,0,0));
		}
		Main.GetInstance ().GetWorld().ProcessTroopZonesWithNegativeWeights(this.ec, size, isAdding, weight);

		if (Main.GetInstance ().IsInSinglePlayerAttack () && !config.isVisibleObject) {
			this.ec.display.Hide();
		}
	}

}
