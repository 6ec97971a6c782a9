using System.Collections.Generic;

/// <summary>
/// The home army: the troops the home player's camps hold (per capacity stat), and the troops
/// spent in the current world, which the player retrains after a battle. When the home camps
/// leave the simulation for a battle their troops are kept as the army going into it; both
/// records belong to one world load (BattleMgr.battleCounter).
/// </summary>
public class TroopMgr
{
	private Dictionary<TagEnum, int> m_spentTroops = new Dictionary<TagEnum, int>();
	private int m_spentWorld = -1;
	private Dictionary<TagEnum, int> m_armyAtDeparture = new Dictionary<TagEnum, int>();
	private int m_departureWorld = -1;

	public void Init()
	{
		Reset();
	}

	public void Reset()
	{
		m_spentTroops.Clear();
		m_armyAtDeparture.Clear();
		m_spentWorld = -1;
		m_departureWorld = -1;
	}

	/// <summary>
	/// A troop of the army entering the field is spent.
	/// </summary>
	public void OnTroopDeployed(EntityController troop)
	{
		if (m_spentWorld != BattleMgr.battleCounter)
		{
			m_spentTroops.Clear();
			m_spentWorld = BattleMgr.battleCounter;
		}
		Add(m_spentTroops, troop.entityId, 1);
	}

	/// <summary>
	/// A home camp leaving the simulation adds its troops to the army going into the next world.
	/// </summary>
	public void OnHomeFactoryRemoved(EntityController factory)
	{
		if (m_departureWorld != BattleMgr.battleCounter)
		{
			m_armyAtDeparture.Clear();
			m_departureWorld = BattleMgr.battleCounter;
		}
		foreach (TroopModel troop in factory.GetTroops())
		{
			Add(m_armyAtDeparture, troop.troopType, troop.numTroops);
		}
	}

	private static void Add(Dictionary<TagEnum, int> troops, TagEnum type, int amount)
	{
		int current;
		troops.TryGetValue(type, out current);
		troops[type] = current + amount;
	}

	public Dictionary<TagEnum, int> GetSpentTroops()
	{
		return m_spentWorld == BattleMgr.battleCounter ? new Dictionary<TagEnum, int>(m_spentTroops) : new Dictionary<TagEnum, int>();
	}

	/// <summary>
	/// At home, what the home camps hold. Elsewhere, the army that left home less what was spent
	/// since.
	/// </summary>
	public Dictionary<TagEnum, int> GetCurrentTroops()
	{
		Dictionary<TagEnum, int> troops = new Dictionary<TagEnum, int>();
		bool homeCampsPresent = false;
		foreach (EntityController factory in HomeFactories())
		{
			homeCampsPresent = true;
			foreach (TroopModel troop in factory.GetTroops())
			{
				Add(troops, troop.troopType, troop.numTroops);
			}
		}
		if (!homeCampsPresent && m_departureWorld == BattleMgr.battleCounter)
		{
			Dictionary<TagEnum, int> spent = GetSpentTroops();
			foreach (KeyValuePair<TagEnum, int> troop in m_armyAtDeparture)
			{
				int used;
				spent.TryGetValue(troop.Key, out used);
				if (troop.Value > used)
				{
					troops[troop.Key] = troop.Value - used;
				}
			}
		}
		return troops;
	}

	/// <summary>
	/// The home camps, restored as they were when the battle began, give up the troops spent in it.
	/// </summary>
	public static void SpendFromCamps(List<EntityController> entities, Dictionary<TagEnum, int> spent)
	{
		Dictionary<TagEnum, int> left = new Dictionary<TagEnum, int>(spent);
		foreach (EntityController factory in entities.FindAll(ec => ec.HasTag(TagEnum.troop_factory)))
		{
			foreach (TroopModel troop in new List<TroopModel>(factory.GetTroops()))
			{
				int used;
				left.TryGetValue(troop.troopType, out used);
				int taken = System.Math.Min(used, troop.numTroops);
				left[troop.troopType] = used - taken;
				troop.numTroops -= taken;
				if (troop.numTroops == 0)
				{
					factory.GetTroops().Remove(troop);
				}
			}
		}
	}

	private static List<EntityController> HomeFactories()
	{
		List<EntityController> factories = new List<EntityController>();
		Main main = Main.GetInstance();
		foreach (EntityController factory in main.tagQuery.Get(TagEnum.troop_factory))
		{
			if (factory.pm == main.pm)
			{
				factories.Add(factory);
			}
		}
		return factories;
	}

	/// <summary>
	/// The housing taken in the home camps that count toward capStat.
	/// </summary>
	public int GetTotalTroopPopulation(TagEnum capStat)
	{
		int population = 0;
		foreach (EntityController factory in HomeFactories())
		{
			if (factory.CapStat() == capStat)
			{
				population += factory.GetTroopPopulation();
			}
		}
		return population;
	}

	public int GetTroopCapacity(TagEnum capStat)
	{
		int capacity = 0;
		foreach (EntityController factory in HomeFactories())
		{
			if (factory.CapStat() == capStat)
			{
				capacity += factory.GetTroopCapacity();
			}
		}
		return capacity;
	}

	/// <summary>
	/// Spells lent by the coalition for a world war attack are gone once the player is home.
	/// </summary>
	public static void CleanupWorldWarOffensiveCoalitionArmySpells(PlayerModel pm)
	{
		foreach (SpellConfig spell in SpellConfig.GetAll())
		{
			if (spell.worldWarCoalitionArmy)
			{
				pm.RemoveSpell(spell.id);
			}
		}
	}
}
