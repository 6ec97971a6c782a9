using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The component every entity GameObject carries: its config, owner, level, body, display and
/// state, and the helpers its config names, which it creates and hands its hooks on to.
/// </summary>
public class EntityController : MonoBehaviour
{
	/// <summary>
	/// A stat table that reads 0 for a stat it does not hold.
	/// </summary>
	public class StatSet
	{
		private Dictionary<TagEnum, int> m_values;

		public StatSet(Dictionary<TagEnum, int> values)
		{
			m_values = values;
		}

		public int Get(TagEnum stat)
		{
			int value;
			m_values.TryGetValue(stat, out value);
			return value;
		}
	}

	public class GroupChild
	{
		public bool isChild;
	}

	/// <summary>
	/// Entities created since the last world load; each new one takes the count as its battleId.
	/// </summary>
	public static int count;

	private static Dictionary<TagEnum, int> s_countByType = new Dictionary<TagEnum, int>();

	public EntityConfig c;
	public TagEnum entityId;
	public int uniqueId;
	public int battleId;
	public int initialOwnerId;
	public PlayerModel pm;
	public IsoBody isobody;
	public EntityDisplay display;

	public bool InSimulation { get; private set; }

	private Tag m_tag;
	private int m_level;
	private TagEnum m_nationOverride = TagEnum.NULL;
	private float m_health;
	private bool m_killed;
	private float m_hitCooldown;
	private Vector3 m_direction = Vector3.right;
	private string m_tileset = string.Empty;
	private bool m_ftueReady;
	private bool m_gateOpen;
	private bool m_connectedToTownHall;
	private int m_numCitizens;
	private int m_rubies;
	private int m_worldWarLoot;
	private double m_upgradeEndTime;
	private TagEnum m_researchItem = TagEnum.NULL;
	private string m_researchTech;
	private double m_researchEndTime;
	private double m_clearEndTime;
	private List<string> m_researchedTechs = new List<string>();
	private List<TroopModel> m_troops = new List<TroopModel>();
	private List<TroopModel> m_troopQueue = new List<TroopModel>();
	private List<TroopModel> m_unspawnedDefenders = new List<TroopModel>();
	private Dictionary<int, Vector3> m_layoutPositions = new Dictionary<int, Vector3>();
	private List<EntityController> m_groupObjects = new List<EntityController>();
	private Dictionary<EntityController, Vector3> m_groupPositions = new Dictionary<EntityController, Vector3>();
	private GroupChild m_groupChild = new GroupChild();
	private TroopHelper m_troopHelper = new TroopHelper();
	private List<KeyValuePair<int, int>> m_aoeCells = new List<KeyValuePair<int, int>>();

	private VaultHelper m_vaultHelper;
	private ActivationHelper m_activationHelper;
	private NinjaCampHelper m_ninjaCampHelper;
	private PartisanHelper m_partisanHelper;
	private TurtleShipHelper m_turtleShipHelper;
	private ParatrooperTroopUnitHelper m_paratrooperHelper;
	private NextHelper m_nextHelper;
	private TroopZoneHelper m_troopZoneHelper;

	public static void ResetCountByType()
	{
		s_countByType.Clear();
	}

	public static int GetCountByType(TagEnum type)
	{
		int typeCount;
		s_countByType.TryGetValue(type, out typeCount);
		return typeCount;
	}

	/// <summary>
	/// Called once by GameObjectFactory on a new entity: takes its config and owner, creates the
	/// helpers the config names and starts them from their reset state.
	/// </summary>
	public void InitOnceOnCreateNew(EntityConfig config, PlayerModel owner, Tag tag)
	{
		c = config;
		entityId = config.entityId;
		pm = owner;
		m_tag = tag;
		battleId = count++;
		s_countByType[entityId] = GetCountByType(entityId) + 1;
		isobody = new IsoBody { box = config.box, fallSpeed = config.fallSpeed };
		display = new EntityDisplay(this);
		foreach (TroopModel defender in config.garrison)
		{
			m_unspawnedDefenders.Add(new TroopModel(defender.troopType, defender.level, defender.nation, defender.numTroops, 0, -1));
		}

		if (config.vaultHelper) m_vaultHelper = new VaultHelper(this);
		if (config.activationHelperConfig != null) m_activationHelper = new ActivationHelper(this);
		if (config.ninjaCampHelperConfig != null) m_ninjaCampHelper = new NinjaCampHelper(this);
		if (config.partisanHelperConfig != null) m_partisanHelper = new PartisanHelper(this);
		if (config.turtleShipHelper) m_turtleShipHelper = new TurtleShipHelper(this);
		if (config.paratrooperHelper) m_paratrooperHelper = new ParatrooperTroopUnitHelper(this);
		if (config.nextHelperConfig != null) m_nextHelper = new NextHelper(this);
		if (config.troopZoneHelperConfig != null) m_troopZoneHelper = new TroopZoneHelper(this);

		Reset();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.InitOnceOnCreateNew();
		if (m_turtleShipHelper != null) m_turtleShipHelper.InitOnceOnCreateNew();
		m_health = GetMaxHealth();
	}

	public void Reset()
	{
		if (m_vaultHelper != null) m_vaultHelper.Reset();
		if (m_activationHelper != null) m_activationHelper.Reset();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.Reset();
		if (m_partisanHelper != null) m_partisanHelper.Reset();
		if (m_turtleShipHelper != null) m_turtleShipHelper.Reset();
	}

	public void AddGroupChild(EntityController child, Vector3 offset)
	{
		child.m_groupChild.isChild = true;
		m_groupObjects.Add(child);
		m_groupPositions[child] = offset;
	}

	#region Simulation hooks
	public void OnPreAddedToSimulation()
	{
		UpdateDisplay(false);
	}

	/// <summary>
	/// Enters the tag index, and a moving unit its world cell, before the helpers start.
	/// </summary>
	public void OnAddedToSimulation()
	{
		InSimulation = true;
		Main main = Main.GetInstance();
		main.tagQuery.Add(this);
		if (Moves())
		{
			World world = main.GetWorld();
			Vector3 position = isobody.position;
			world.AddUnit(world.GamePosToWorldPosX(position), world.GamePosToWorldPosY(position), this);
		}
		AddAoe();
		if (m_activationHelper != null) m_activationHelper.OnAddedToSimulation();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.OnAddedToSimulation();
		if (m_turtleShipHelper != null) m_turtleShipHelper.OnAddedToSimulation();
		if (m_troopZoneHelper != null) m_troopZoneHelper.OnAddedToSimulation();
		// A paratrooper entering a battle was dropped by a transport and starts falling.
		if (m_paratrooperHelper != null && !main.IsAtPeacefulHome())
		{
			m_paratrooperHelper.DeployFromTransport();
		}
		// Summoned troops and minions do not come from the army.
		if (HasTag(TagEnum.player_troop) && !main.IsAtPeacefulHome() && m_troopHelper.summoningEntity == 0 && m_troopHelper.master == null && !m_troopHelper.isMinionInReplay)
		{
			main.troopMgr.OnTroopDeployed(this);
		}
	}

	public void OnPostAddedToSimulation()
	{
		OffScreenNotifMgr.Instance.Register(this);
	}

	/// <summary>
	/// Health is left as it is: a defender spawned hurt keeps its starting damage.
	/// </summary>
	public void OnAttackModeInit()
	{
		SetAttackMode(true);
	}

	public void OnRemovedFromSimulation()
	{
		InSimulation = false;
		Main main = Main.GetInstance();
		main.tagQuery.Remove(this);
		if (HasTag(TagEnum.troop_factory) && pm == main.pm)
		{
			main.troopMgr.OnHomeFactoryRemoved(this);
		}
		RemoveAoe();
		OffScreenNotifMgr.Instance.Deregister(this);
		if (m_activationHelper != null) m_activationHelper.OnRemovedFromSimulation();
		if (m_vaultHelper != null) m_vaultHelper.OnRemovedFromSimulation();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.OnRemovedFromSimulation();
		if (m_turtleShipHelper != null) m_turtleShipHelper.OnRemovedFromSimulation();
	}

	/// <summary>
	/// One fixed step: timers that ended complete, a living unit walks toward its target and hits
	/// it, an AoE source hurts the units registered with it, and the helpers tick.
	/// </summary>
	public void SimTick()
	{
		if (!InSimulation)
		{
			return;
		}
		// The home player's timers run out only at home.
		Main main = Main.GetInstance();
		double now = Main.getTime();
		if (main.IsAtPeacefulHome())
		{
			if (m_upgradeEndTime > 0 && now >= m_upgradeEndTime)
			{
				LevelUp(true, true, true, true, true);
			}
			if (IsResearching() && now >= m_researchEndTime)
			{
				CompleteResearch(true);
			}
			if (m_clearEndTime > 0 && now >= m_clearEndTime)
			{
				m_clearEndTime = 0;
				main.DeleteGameObject(this);
				main.RemoveFromSimulation(this);
				return;
			}
		}
		if (!m_killed)
		{
			if (!main.IsAtPeacefulHome())
			{
				TakeAttackSpot(main);
				TakeDefenseTarget(main);
			}
			MoveTowardTarget();
			HitTarget();
		}
		if (c.aoeDamagePerSecond > 0f)
		{
			foreach (EntityController receiver in main.aoeManager.GetReceivers(this))
			{
				receiver.TakeDamage(c.aoeDamagePerSecond * Time.fixedDeltaTime);
			}
		}
		if (m_activationHelper != null) m_activationHelper.FixedUpdate();
		if (m_vaultHelper != null) m_vaultHelper.FixedUpdate();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.FixedUpdate();
		if (m_partisanHelper != null) m_partisanHelper.FixedUpdate();
		if (m_turtleShipHelper != null) m_turtleShipHelper.FixedUpdate();
		if (m_paratrooperHelper != null) m_paratrooperHelper.FixedUpdate();
	}

	public void RenderTick()
	{
		display.RenderTick(Time.deltaTime);
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.Update();
		transform.position = IsoTransform.iso2Screen(isobody.position);
	}

	public void OnNewWorldWakeup()
	{
		m_health = GetMaxHealth();
		m_killed = false;
		UpdateDisplay(true);
		UpdateDisplayState();
	}

	public void OnSoftReset()
	{
		InvalidateCachedArtset();
		display.Show();
	}

	/// <summary>
	/// Tapping a ninja camp whose pick is up collects it first, so its cooldown bar shows.
	/// </summary>
	public void Select()
	{
		if (m_ninjaCampHelper != null && m_ninjaCampHelper.ShouldHarvestOnTap()) m_ninjaCampHelper.CollectHireTroop();
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.Select();
	}

	public void Unselect()
	{
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.Unselect();
	}

	public void DoDoubleTapAction()
	{
		if (m_vaultHelper != null) m_vaultHelper.DoDoubleTapAction();
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		if (m_vaultHelper != null) m_vaultHelper.FillInfoBarDataList(infoBarDataList);
		if (m_activationHelper != null) m_activationHelper.FillInfoBarDataList(infoBarDataList);
		if (m_ninjaCampHelper != null) m_ninjaCampHelper.FillInfoBarDataList(infoBarDataList);
		if (m_partisanHelper != null) m_partisanHelper.FillInfoBarDataList(infoBarDataList);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		if (m_vaultHelper != null) m_vaultHelper.FillNextLevelDataList(infoBarDataList);
		if (m_activationHelper != null) m_activationHelper.FillNextLevelDataList(infoBarDataList);
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (m_vaultHelper != null) m_vaultHelper.FillActionIconDataList(actionIconDataList);
		if (m_activationHelper != null) m_activationHelper.FillActionIconDataList(actionIconDataList);
		if (m_nextHelper != null) m_nextHelper.FillActionIconDataList(actionIconDataList);
	}
	#endregion

	#region Health
	public float GetMaxHealth()
	{
		if (TroopConfig.Get(entityId) != null)
		{
			return TroopConfig.GetMaxHealthWithBonusesAtHome(entityId, GetNation(), m_level);
		}
		return c.GetHealth(m_level);
	}

	public float GetHealth()
	{
		return m_health;
	}

	/// <summary>
	/// An entity without health (max 0) never dies. The first hit that empties it kills it once.
	/// </summary>
	public void TakeDamage(float amount)
	{
		if (GetMaxHealth() <= 0f || m_killed)
		{
			return;
		}
		m_health = Mathf.Max(0f, m_health - amount);
		if (m_health <= 0f)
		{
			OnKilled();
		}
	}

	public void OnKilled()
	{
		m_killed = true;
		if (m_partisanHelper != null) m_partisanHelper.OnKilled();
	}

	public bool IsDead()
	{
		return m_killed;
	}

	/// <summary>
	/// A negative percent leaves the health full. Example: 30 gives 70% of max health.
	/// </summary>
	public void SetStartingDamagePercent(float percent)
	{
		if (percent >= 0f)
		{
			m_health = GetMaxHealth() * (100f - percent) / 100f;
		}
	}
	#endregion

	#region Level and stats
	public int GetLevel()
	{
		return m_level;
	}

	public void SetLevel(int level)
	{
		m_level = level;
		m_health = GetMaxHealth();
		InvalidateCachedArtset();
	}

	/// <summary>
	/// Instantly goes up one level, or else starts the upgrade timer of the next level (a level
	/// without upgrade time completes at once). save writes the entity, grantXP adds the level's XP
	/// stat to the owner, updateStats refills health to the new maximum.
	/// </summary>
	public void LevelUp(bool instant, bool save, bool updateDisplay, bool grantXP, bool updateStats)
	{
		if (!instant && c.GetUpgradeTime(m_level + 1) > 0)
		{
			m_upgradeEndTime = Main.getTime() + c.GetUpgradeTime(m_level + 1);
		}
		else
		{
			m_upgradeEndTime = 0;
			m_level++;
			InvalidateCachedArtset();
			if (grantXP && c.GetStat(m_level, TagEnum.XP) > 0)
			{
				pm.SimAdd(TagEnum.XP, c.GetStat(m_level, TagEnum.XP));
			}
			if (updateStats)
			{
				m_health = GetMaxHealth();
			}
		}
		if (updateDisplay)
		{
			UpdateDisplay(true);
			UpdateDisplayState();
		}
		if (save)
		{
			Main.GetInstance().UpdateEntity(this);
		}
	}

	public bool IsUpgrading()
	{
		return m_upgradeEndTime > 0;
	}

	public bool IsConstructed()
	{
		return m_level > 0;
	}

	public StatSet GetStats()
	{
		return new StatSet(c.GetStats(m_level));
	}

	public StatSet GetMaxStats()
	{
		return new StatSet(c.GetStats(c.GetMaxLevel()));
	}

	public int GetCurrentLevelAmount(TagEnum stat)
	{
		return c.GetStat(m_level, stat);
	}

	/// <summary>
	/// What the next level adds to the stat; 0 at the top level.
	/// </summary>
	public int GetNextLevelAmount(TagEnum stat)
	{
		if (m_level >= c.GetMaxLevel())
		{
			return 0;
		}
		return c.GetStat(m_level + 1, stat) - c.GetStat(m_level, stat);
	}

	public int GetMaxLevelAmount(TagEnum stat)
	{
		return c.GetStat(c.GetMaxLevel(), stat);
	}

	public TagEnum CapStat()
	{
		return c.capStat;
	}

	/// <summary>
	/// Paying with gems takes gemCost gems, otherwise resourceCost of the config's cost type. A
	/// move only pays; a purchase also builds, at once when instant.
	/// </summary>
	public void OnCompletePurchase(bool paidWithGems, int gemCost, bool instant, int resourceCost, bool isMove, bool save)
	{
		if (paidWithGems && gemCost > 0)
		{
			pm.SimSubtract(TagEnum.GEMS, gemCost);
		}
		else if (resourceCost > 0 && c.costType != TagEnum.NULL)
		{
			pm.SimSubtract(c.costType, resourceCost);
		}
		// A bought building that is not in the world yet enters it now.
		if (!isMove && !InSimulation)
		{
			Main.GetInstance().AddToSimulation(this);
		}
		if (!isMove)
		{
			LevelUp(instant, save, true, true, true);
		}
		else if (save)
		{
			Main.GetInstance().UpdateEntity(this);
		}
	}
	#endregion

	#region Research
	public bool IsResearching()
	{
		return m_researchItem != TagEnum.NULL || !string.IsNullOrEmpty(m_researchTech);
	}

	public bool IsItemBeingResearched(TagEnum item)
	{
		return item != TagEnum.NULL && m_researchItem == item;
	}

	/// <summary>
	/// Finishes the research under way: a troop is unlocked or raised one level, a tech is added
	/// to the researched ones. save writes the entity and the player.
	/// </summary>
	public void CompleteResearch(bool save)
	{
		if (m_researchItem != TagEnum.NULL)
		{
			if (pm.GetTroopLevel(m_researchItem) < 1)
			{
				pm.UnlockTroop(m_researchItem);
			}
			else
			{
				pm.UpgradeTroopLevel(m_researchItem);
			}
		}
		if (!string.IsNullOrEmpty(m_researchTech) && !m_researchedTechs.Contains(m_researchTech))
		{
			m_researchedTechs.Add(m_researchTech);
		}
		m_researchItem = TagEnum.NULL;
		m_researchTech = null;
		m_researchEndTime = 0;
		if (save)
		{
			Main.GetInstance().UpdateEntity(this);
			Main.GetInstance().SavePlayerState();
		}
	}

	public bool HasResearchedTech(TechConfig tech)
	{
		return m_researchedTechs.Contains(tech.id);
	}

	/// <summary>
	/// Researches the tech at once and applies its stat changes to the owner.
	/// </summary>
	public void InstantResearch(TechConfig tech)
	{
		if (m_researchedTechs.Contains(tech.id))
		{
			return;
		}
		m_researchedTechs.Add(tech.id);
		ApplyTechDeltas(tech);
	}

	public void ResetLibraryResearch()
	{
		m_researchedTechs.Clear();
		m_researchTech = null;
		m_researchEndTime = 0;
	}

	/// <summary>
	/// Tech changes are not saved with the player, so each world load applies them again.
	/// </summary>
	public void ApplyLibraryDependentStats()
	{
		foreach (string techId in m_researchedTechs)
		{
			TechConfig tech = TechConfig.Get(techId);
			if (tech != null)
			{
				ApplyTechDeltas(tech);
			}
		}
	}

	private void ApplyTechDeltas(TechConfig tech)
	{
		foreach (DeltaConfig delta in tech.nonPersistentDeltas)
		{
			pm.SimAdd(delta.tag, delta.GetAmount());
		}
	}
	#endregion

	#region Troops
	public TroopHelper GetTroopHelper()
	{
		return m_troopHelper;
	}

	public void SetAttackMode(bool attackMode)
	{
		m_troopHelper.attackMode = attackMode;
	}

	public void SwitchToDefense()
	{
		m_troopHelper.isOnDefense = true;
		m_tag.AddTag(TagEnum.defender);
	}

	public void SetCanSurvive(bool canSurvive)
	{
		m_troopHelper.canSurvive = canSurvive;
	}

	public void SetCreatingFactory(EntityController factory)
	{
		m_troopHelper.creatingFactory = factory;
	}

	public void SetSummoningEntity(int summoningEntity)
	{
		m_troopHelper.summoningEntity = summoningEntity;
	}

	public void SetIsMinionInReplayFlag(bool isMinion)
	{
		m_troopHelper.isMinionInReplay = isMinion;
	}

	public bool IsMinionInReplay()
	{
		return m_troopHelper.isMinionInReplay;
	}

	public void SetTroopMaster(EntityController master)
	{
		m_troopHelper.master = master;
	}

	public bool HasTroopMaster()
	{
		return m_troopHelper.master != null;
	}

	public void SetTargetLocation(Vector3 location)
	{
		m_troopHelper.targetLocation = location;
		m_troopHelper.hasTargetLocation = true;
	}

	public bool IsGeneral()
	{
		return TroopConfig.GetType(entityId) == TagEnum.general;
	}

	public bool IsMercenary()
	{
		return TroopConfig.GetType(entityId) == TagEnum.mercenary;
	}

	public bool IsParatrooper()
	{
		return m_paratrooperHelper != null;
	}

	public bool IsRangedUnit()
	{
		return TroopConfig.Get(entityId) != null && !TroopConfig.IsMeleeRangeDescription(entityId, m_level);
	}

	public bool ShouldWarpIn()
	{
		return c.warpIn;
	}

	public int GetTroopCapacity()
	{
		return GetStats().Get(CapStat());
	}

	public int GetTroopCount()
	{
		int troopCount = 0;
		foreach (TroopModel troop in m_troops)
		{
			troopCount += troop.numTroops;
		}
		return troopCount;
	}

	/// <summary>
	/// The housing the troops held here take, each by its queue cost.
	/// </summary>
	public int GetTroopPopulation()
	{
		return Population(m_troops);
	}

	public int GetEnqueuedTroopPopulation()
	{
		return Population(m_troopQueue);
	}

	private int Population(List<TroopModel> troops)
	{
		int population = 0;
		foreach (TroopModel troop in troops)
		{
			population += troop.numTroops * TroopConfig.GetQueueCost(troop.troopType, troop.level);
		}
		return population;
	}

	public List<TroopModel> GetTroops()
	{
		return m_troops;
	}

	/// <summary>
	/// Copies, so spawning from the list does not change what the entity holds.
	/// </summary>
	public List<TroopModel> GetUnspawnedDefenders()
	{
		List<TroopModel> defenders = new List<TroopModel>();
		foreach (TroopModel defender in m_unspawnedDefenders)
		{
			defenders.Add(new TroopModel(defender.troopType, defender.level, defender.nation == TagEnum.NULL ? GetNation() : defender.nation, defender.numTroops, 0, -1));
		}
		return defenders;
	}

	public void RefreshGarrisonedDefenderArt()
	{
		display.garrisonArt.Clear();
		foreach (TroopModel defender in m_unspawnedDefenders)
		{
			display.garrisonArt.Add(Tag.GetStringFromTag(defender.troopType) + "_" + defender.level);
		}
	}
	#endregion

	#region Owner, nation, tags
	public TagEnum GetNation()
	{
		return m_nationOverride != TagEnum.NULL ? m_nationOverride : pm.GetNation();
	}

	public void OverrideNation(TagEnum nation)
	{
		m_nationOverride = nation;
		InvalidateCachedArtset();
	}

	public PlayerID GetOwnerPlayerId()
	{
		return pm.id;
	}

	public Tag GetTagComponent()
	{
		return m_tag;
	}

	public bool HasTag(TagEnum tag)
	{
		return m_tag.HasTag(tag);
	}

	public string GetDisplayName()
	{
		return c.GetDisplayName(pm);
	}

	public bool IsNonCritical()
	{
		return c.nonCritical;
	}

	public bool Moves()
	{
		return c.moves;
	}

	public bool IsGate()
	{
		return c.isGate;
	}

	public bool IsGateOpen()
	{
		return m_gateOpen;
	}

	public bool IsCitizenHome()
	{
		return c.citizens > 0;
	}

	public int NumCitizens()
	{
		return m_numCitizens;
	}

	/// <summary>
	/// Fills the home with the citizens it houses and returns how many moved in.
	/// </summary>
	public int GetNewCitizens()
	{
		int newCitizens = c.citizens - m_numCitizens;
		m_numCitizens = c.citizens;
		return newCitizens;
	}

	/// <summary>
	/// Called on the town hall: floods out from its footprint along road cells and marks every
	/// entity touching the flood as connected, the others as not. With updateDisplays the entities
	/// whose connection changed redraw.
	/// </summary>
	public void CheckTownHallConnections(bool updateDisplays)
	{
		World world = Main.GetInstance().GetWorld();
		int startX, endX, startY, endY;
		world.GetEntityExtents(this, out startX, out endX, out startY, out endY);
		HashSet<int> reached = new HashSet<int>();
		Queue<int> open = new Queue<int>();
		for (int x = startX; x <= endX; x++)
		{
			for (int y = startY; y <= endY; y++)
			{
				if (world.IsValid(x, y) && reached.Add(y * world.Width + x))
				{
					open.Enqueue(y * world.Width + x);
				}
			}
		}
		HashSet<EntityController> connected = new HashSet<EntityController>();
		while (open.Count > 0)
		{
			int cell = open.Dequeue();
			int cx = cell % world.Width;
			int cy = cell / world.Width;
			foreach (int[] step in new int[][] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
			{
				int nx = cx + step[0];
				int ny = cy + step[1];
				if (!world.IsValid(nx, ny))
				{
					continue;
				}
				connected.UnionWith(world.GetEntities(nx, ny));
				if (world.IsRoad(nx, ny) && reached.Add(ny * world.Width + nx))
				{
					open.Enqueue(ny * world.Width + nx);
				}
			}
		}
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			bool isConnected = connected.Contains(ec);
			if (ec.m_connectedToTownHall != isConnected)
			{
				ec.m_connectedToTownHall = isConnected;
				if (updateDisplays)
				{
					ec.UpdateDisplay(true);
				}
			}
		}
	}

	public bool IsBeingCleared()
	{
		return m_clearEndTime > 0;
	}

	public bool HasRubies()
	{
		return m_rubies > 0;
	}

	public bool HasWorldWarLoot()
	{
		return m_worldWarLoot > 0;
	}

	public RecipeConfig GetRecipe(string recipeName)
	{
		RecipeConfig recipe;
		c.recipes.TryGetValue(recipeName, out recipe);
		return recipe;
	}

	public void ReadyFTUE()
	{
		m_ftueReady = true;
	}

	public bool IsBoosted()
	{
		return (m_vaultHelper != null && m_vaultHelper.IsBoosted()) || (m_activationHelper != null && m_activationHelper.GetBattleFill() > 0);
	}

	public double GetDepositTime()
	{
		return m_vaultHelper != null ? m_vaultHelper.GetDepositTime() : 0.0;
	}

	public VaultHelper GetVaultHelper()
	{
		return m_vaultHelper;
	}

	public ActivationHelper GetActivationHelper()
	{
		return m_activationHelper;
	}

	public TurtleShipHelper GetTurtleShipHelper()
	{
		return m_turtleShipHelper;
	}

	public Overlay GetOverlayComponent()
	{
		Overlay overlay = gameObject.GetComponent<Overlay>();
		if (overlay == null)
		{
			overlay = gameObject.AddComponent<Overlay>();
		}
		return overlay;
	}

	public void AddBubbleText(string text)
	{
		BubbleText.Show(this, text);
	}

	public bool IsSafeToDismiss()
	{
		return !display.IsFading();
	}
	#endregion

	#region Position
	/// <summary>
	/// Places the entity and its group children (at their offsets) without touching the world grid.
	/// </summary>
	public void ForcePosition(Vector3 position)
	{
		isobody.ForcePosition2(position);
		foreach (EntityController child in m_groupObjects)
		{
			child.ForcePosition(position + m_groupPositions[child]);
		}
		transform.position = IsoTransform.iso2Screen(position);
	}

	public void ForceDirection(Vector3 direction)
	{
		if (direction != Vector3.zero)
		{
			m_direction = direction.normalized;
		}
	}

	public bool IsPositionValid()
	{
		return isobody.IsPositionValid();
	}

	/// <summary>
	/// A town hall without a position takes the first free spot.
	/// </summary>
	public void ResetPosition()
	{
		Vector3 position;
		Util.FindCanPlaceSpot(this, out position, Vector3.zero);
		ForcePosition(position);
	}

	/// <summary>
	/// Moves the entity; a unit in the simulation changes world cell, and an AoE source moves its
	/// zone with it.
	/// </summary>
	public void UpdatePositionAndWorldGrid(Vector3 newPosition)
	{
		if (InSimulation && Moves())
		{
			World world = Main.GetInstance().GetWorld();
			Vector3 oldPosition = isobody.position;
			int oldX = world.GamePosToWorldPosX(oldPosition);
			int oldY = world.GamePosToWorldPosY(oldPosition);
			int newX = world.GamePosToWorldPosX(newPosition);
			int newY = world.GamePosToWorldPosY(newPosition);
			if (oldX != newX || oldY != newY)
			{
				world.MoveUnit(oldX, oldY, newX, newY, this);
			}
		}
		bool movesAoe = InSimulation && c.aoeRadius > 0;
		if (movesAoe)
		{
			RemoveAoe();
		}
		ForcePosition(newPosition);
		if (movesAoe)
		{
			AddAoe();
		}
	}

	private void MoveTowardTarget()
	{
		if (!m_troopHelper.hasTargetLocation || c.speed <= 0f)
		{
			return;
		}
		Vector3 toTarget = m_troopHelper.targetLocation - isobody.position;
		float step = c.speed * Time.fixedDeltaTime;
		if (toTarget.magnitude <= step)
		{
			m_troopHelper.hasTargetLocation = false;
			UpdatePositionAndWorldGrid(m_troopHelper.targetLocation);
			ChangeDisplayState(TagEnum.idle);
			return;
		}
		ForceDirection(toTarget);
		UpdatePositionAndWorldGrid(isobody.position + toTarget.normalized * step);
	}

	/// <summary>
	/// A deployed attacker that stands still with no standing target takes the nearest standing
	/// building of another owner and heads for the spot the spreader hands out around it (an air
	/// unit its hover spot), at its attack range.
	/// </summary>
	private void TakeAttackSpot(Main main)
	{
		EntityController target = m_troopHelper.target;
		if (!HasTag(TagEnum.player_troop) || m_troopHelper.hasTargetLocation || (target != null && target.InSimulation && !target.IsDead()) || (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling()))
		{
			return;
		}
		target = NearestStanding(main, ec => ec.pm != pm && ec.HasTag(TagEnum.building));
		m_troopHelper.target = target;
		if (target != null)
		{
			float range = TroopConfig.GetAttackRadiusWithBonuses(entityId, m_level);
			SetTargetLocation(HasTag(TagEnum.air_unit) ? TroopSpreader.RequestPositionAirHover(this, target, isobody.position, range) : TroopSpreader.RequestPosition(this, target, isobody.position, range));
		}
	}

	/// <summary>
	/// A troop on defense in attack mode takes the nearest standing player troop and walks toward
	/// it until it is within its attack radius.
	/// </summary>
	private void TakeDefenseTarget(Main main)
	{
		if (!HasTag(TagEnum.defender) || !m_troopHelper.attackMode || TroopConfig.Get(entityId) == null || (m_paratrooperHelper != null && m_paratrooperHelper.IsFalling()))
		{
			return;
		}
		EntityController target = NearestStanding(main, ec => ec.HasTag(TagEnum.player_troop));
		m_troopHelper.target = target;
		m_troopHelper.hasTargetLocation = false;
		if (target != null)
		{
			Bounds bounds = target.GetAttackBounds();
			if (Util.GetDistanceFromObjectBoundry(bounds.extents.x, bounds.center, isobody.position) > TroopConfig.GetAttackRadiusWithBonuses(entityId, m_level))
			{
				SetTargetLocation(bounds.center);
			}
		}
	}

	private EntityController NearestStanding(Main main, Func<EntityController, bool> match)
	{
		EntityController nearest = null;
		foreach (EntityController ec in main.GetObjectsInSimulation())
		{
			if (match(ec) && !ec.IsDead() && (nearest == null || Vector3.Distance(ec.isobody.position, isobody.position) < Vector3.Distance(nearest.isobody.position, isobody.position)))
			{
				nearest = ec;
			}
		}
		return nearest;
	}

	/// <summary>
	/// A unit in attack mode with nowhere left to walk (at its spot, or with its target in reach)
	/// hits its standing target with its troop damage every attack-speed seconds.
	/// </summary>
	private void HitTarget()
	{
		EntityController target = m_troopHelper.target;
		if (m_hitCooldown > 0f)
		{
			m_hitCooldown -= Time.fixedDeltaTime;
		}
		if (!m_troopHelper.attackMode || m_troopHelper.hasTargetLocation || target == null || !target.InSimulation || target.IsDead() || m_hitCooldown > 0f)
		{
			return;
		}
		m_hitCooldown += TroopConfig.GetAttackSpeedWithBonuses(entityId, GetNation(), m_level);
		target.TakeDamage(TroopConfig.GetDamageWithBonuses(entityId, GetNation(), m_level));
	}

	private void AddAoe()
	{
		if (c.aoeRadius <= 0)
		{
			return;
		}
		World world = Main.GetInstance().GetWorld();
		int x = world.GamePosToWorldPosX(isobody.position);
		int y = world.GamePosToWorldPosY(isobody.position);
		for (int px = x - c.aoeRadius; px <= x + c.aoeRadius; px++)
		{
			for (int py = y - c.aoeRadius; py <= y + c.aoeRadius; py++)
			{
				if (world.IsValid(px, py) && (px - x) * (px - x) + (py - y) * (py - y) <= c.aoeRadius * c.aoeRadius)
				{
					world.AddAoe(px, py, this);
					m_aoeCells.Add(new KeyValuePair<int, int>(px, py));
				}
			}
		}
	}

	/// <summary>
	/// World.RemoveAoe leaves the receivers registered, so they are dropped here.
	/// </summary>
	private void RemoveAoe()
	{
		if (m_aoeCells.Count == 0)
		{
			return;
		}
		World world = Main.GetInstance().GetWorld();
		foreach (KeyValuePair<int, int> cell in m_aoeCells)
		{
			world.RemoveAoe(cell.Key, cell.Value, this);
		}
		m_aoeCells.Clear();
		Main.GetInstance().aoeManager.UnregisterAllReceivers(this);
	}

	public Bounds GetAttackBounds()
	{
		return isobody.GetBounds();
	}

	public int GetFootprintSize()
	{
		return (int)(isobody.box.x * isobody.box.y);
	}

	public List<EntityController> GetGroupObjects()
	{
		return m_groupObjects;
	}

	public Dictionary<EntityController, Vector3> GetGroupPositions()
	{
		return m_groupPositions;
	}

	public GroupChild GetGroupChild()
	{
		return m_groupChild;
	}

	/// <summary>
	/// Layout 0 is the one in play; the others are the player's saved base layouts.
	/// </summary>
	public bool IsValidMultiLayout()
	{
		return m_layoutPositions.Count > 1;
	}

	public void SyncLayouts()
	{
		List<int> layouts = new List<int>(m_layoutPositions.Keys);
		foreach (int layout in layouts)
		{
			m_layoutPositions[layout] = isobody.position;
		}
		m_layoutPositions[0] = isobody.position;
	}

	public void SetInvalidLayouts()
	{
		m_layoutPositions.Clear();
		m_layoutPositions[0] = isobody.position;
	}
	#endregion

	#region Display
	public void ChangeDisplayState(TagEnum state, TagEnum secondaryState = TagEnum.NULL)
	{
		display.ChangeState(Tag.GetStringFromTag(state));
		if (secondaryState != TagEnum.NULL)
		{
			display.ChangeSecondaryState(Tag.GetStringFromTag(secondaryState));
		}
	}

	/// <summary>
	/// The art set is named by entity, level, nation and tileset, and kept until invalidated.
	/// </summary>
	public void UpdateDisplay(bool forceUpdate = false)
	{
		if (display.artset == null || forceUpdate)
		{
			display.artset = Tag.GetStringFromTag(entityId) + "_" + m_level + "_" + Tag.GetStringFromTag(GetNation()) + (string.IsNullOrEmpty(m_tileset) ? string.Empty : "_" + m_tileset);
		}
		transform.position = IsoTransform.iso2Screen(isobody.position);
	}

	public void ForcedUpdateDisplay()
	{
		UpdateDisplay(true);
	}

	public void InvalidateCachedArtset()
	{
		display.artset = null;
	}

	/// <summary>
	/// A building shows its construction while upgrading and its level otherwise; a unit keeps
	/// its animation state.
	/// </summary>
	public void UpdateDisplayState()
	{
		if (!Moves())
		{
			display.ChangeState(IsUpgrading() ? "construction" : "level_" + m_level);
		}
		UpdateSecondaryDisplay();
	}

	public void UpdateSecondaryDisplay()
	{
		if (m_activationHelper != null) m_activationHelper.UpdateSecondaryDisplay();
	}

	public void SetTileset(string tileset)
	{
		m_tileset = tileset;
		InvalidateCachedArtset();
		UpdateDisplay(true);
	}

	public void ShowOuterLayer()
	{
		display.outerLayerVisible = true;
	}

	public void HideOuterLayer()
	{
		display.outerLayerVisible = false;
	}

	/// <summary>
	/// Plays the particle ahead of the entity: offsetX along its facing, offsetY across it, raised
	/// by heightOffset.
	/// </summary>
	public void FireParticleInForward(TagEnum particle, float heightOffset, float offsetX, float offsetY)
	{
		Vector3 across = new Vector3(-m_direction.y, m_direction.x, 0f);
		Vector3 position = isobody.position + m_direction * offsetX + across * offsetY;
		position.z -= heightOffset;
		ParticleEffectsMgr.instance.Play(particle, IsoTransform.iso2Screen(position), 0);
	}
	#endregion

	#region Save
	/// <summary>
	/// The entity's saved data; the owned helpers save under their own keys.
	/// </summary>
	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["entityId"] = Tag.GetStringFromTag(entityId);
		data["uniqueId"] = uniqueId;
		data["initialOwnerId"] = initialOwnerId;
		data["level"] = m_level;
		data["x"] = isobody.position.x;
		data["y"] = isobody.position.y;
		data["z"] = isobody.position.z;
		if (m_nationOverride != TagEnum.NULL) data["nation"] = Tag.GetStringFromTag(m_nationOverride);
		data["tileset"] = m_tileset;
		data["ftueReady"] = m_ftueReady;
		data["gateOpen"] = m_gateOpen;
		data["numCitizens"] = m_numCitizens;
		data["rubies"] = m_rubies;
		data["worldWarLoot"] = m_worldWarLoot;
		data["upgradeEndTime"] = m_upgradeEndTime;
		data["clearEndTime"] = m_clearEndTime;
		data["researchItem"] = Tag.GetStringFromTag(m_researchItem);
		data["researchTech"] = m_researchTech ?? string.Empty;
		data["researchEndTime"] = m_researchEndTime;
		data["researchedTechs"] = m_researchedTechs.ToArray();
		data["troops"] = SaveTroops(m_troops);
		data["troopQueue"] = SaveTroops(m_troopQueue);
		Dictionary<string, object> layouts = new Dictionary<string, object>();
		foreach (KeyValuePair<int, Vector3> layout in m_layoutPositions)
		{
			layouts[layout.Key.ToString()] = new object[] { layout.Value.x, layout.Value.y };
		}
		data["layouts"] = layouts;
		if (m_vaultHelper != null) data["vaultHelper"] = m_vaultHelper.GetSaveObject();
		if (m_activationHelper != null) data["activationHelper"] = m_activationHelper.GetSaveObject();
		if (m_ninjaCampHelper != null) data["ninjaCampHelper"] = m_ninjaCampHelper.GetSaveObject();
		return data;
	}

	/// <summary>
	/// Reads what GetSaveObject wrote; a missing key keeps the current value. A saved position is
	/// a verified one.
	/// </summary>
	public void LoadObject(Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("uniqueId", out value)) uniqueId = Convert.ToInt32(value);
		if (data.TryGetValue("initialOwnerId", out value)) initialOwnerId = Convert.ToInt32(value);
		if (data.TryGetValue("nation", out value)) m_nationOverride = Tag.GetTagFromString(Convert.ToString(value));
		if (data.TryGetValue("level", out value)) SetLevel(Convert.ToInt32(value));
		if (data.ContainsKey("x") && data.ContainsKey("y"))
		{
			float z = data.TryGetValue("z", out value) ? Convert.ToSingle(value) : 0f;
			ForcePosition(new Vector3(Convert.ToSingle(data["x"]), Convert.ToSingle(data["y"]), z));
		}
		if (data.TryGetValue("tileset", out value)) m_tileset = Convert.ToString(value);
		if (data.TryGetValue("ftueReady", out value)) m_ftueReady = Convert.ToBoolean(value);
		if (data.TryGetValue("gateOpen", out value)) m_gateOpen = Convert.ToBoolean(value);
		if (data.TryGetValue("numCitizens", out value)) m_numCitizens = Convert.ToInt32(value);
		if (data.TryGetValue("rubies", out value)) m_rubies = Convert.ToInt32(value);
		if (data.TryGetValue("worldWarLoot", out value)) m_worldWarLoot = Convert.ToInt32(value);
		if (data.TryGetValue("upgradeEndTime", out value)) m_upgradeEndTime = Convert.ToDouble(value);
		if (data.TryGetValue("clearEndTime", out value)) m_clearEndTime = Convert.ToDouble(value);
		if (data.TryGetValue("researchItem", out value)) m_researchItem = Tag.GetTagFromString(Convert.ToString(value));
		if (m_researchItem == TagEnum.Unknown) m_researchItem = TagEnum.NULL;
		if (data.TryGetValue("researchTech", out value)) m_researchTech = Convert.ToString(value);
		if (data.TryGetValue("researchEndTime", out value)) m_researchEndTime = Convert.ToDouble(value);
		if (data.TryGetValue("researchedTechs", out value))
		{
			m_researchedTechs.Clear();
			foreach (object techId in (IEnumerable)value)
			{
				m_researchedTechs.Add(Convert.ToString(techId));
			}
		}
		if (data.TryGetValue("troops", out value)) LoadTroops(value, m_troops);
		if (data.TryGetValue("troopQueue", out value)) LoadTroops(value, m_troopQueue);
		if (data.TryGetValue("layouts", out value) && value is Dictionary<string, object>)
		{
			m_layoutPositions.Clear();
			foreach (KeyValuePair<string, object> layout in (Dictionary<string, object>)value)
			{
				List<float> xy = new List<float>();
				foreach (object coordinate in (IEnumerable)layout.Value)
				{
					xy.Add(Convert.ToSingle(coordinate));
				}
				m_layoutPositions[int.Parse(layout.Key)] = new Vector3(xy[0], xy[1], 0f);
			}
		}
		if (m_vaultHelper != null && data.TryGetValue("vaultHelper", out value)) m_vaultHelper.LoadObject(value);
		if (m_activationHelper != null && data.TryGetValue("activationHelper", out value)) m_activationHelper.LoadObject(value);
		if (m_ninjaCampHelper != null && data.TryGetValue("ninjaCampHelper", out value)) m_ninjaCampHelper.LoadObject(value);
	}

	private static object[] SaveTroops(List<TroopModel> troops)
	{
		object[] saved = new object[troops.Count];
		for (int i = 0; i < troops.Count; i++)
		{
			saved[i] = new Dictionary<string, object>
			{
				["type"] = Tag.GetStringFromTag(troops[i].troopType),
				["level"] = troops[i].level,
				["amount"] = troops[i].numTroops
			};
		}
		return saved;
	}

	private void LoadTroops(object saved, List<TroopModel> troops)
	{
		troops.Clear();
		foreach (object entry in (IEnumerable)saved)
		{
			Dictionary<string, object> troop = (Dictionary<string, object>)entry;
			troops.Add(new TroopModel(Tag.GetTagFromString(Convert.ToString(troop["type"])), Convert.ToInt32(troop["level"]), GetNation(), Convert.ToInt32(troop["amount"]), 0, -1));
		}
	}
	#endregion
}
