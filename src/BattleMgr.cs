using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a battle from the BattleConfig that Main hands to Start: it leaves the home base (cached
/// for RestoreHomeObjects), sets Main's play state, builds the defender's model and world (from
/// the server for a real player, from the local map file, or from the replay data), then keeps
/// the battle clock, the end and the results that Main reads back on the way home.
/// </summary>
public class BattleMgr
{
	public enum BattleStartReason
	{
		TroopSpell,
		TroopDeploy
	}

	/// <summary>
	/// Holds the opponents taken for this attack until they are released.
	/// </summary>
	public class Matchmaker
	{
		private List<PlayerID> m_locked = new List<PlayerID>();

		public void Lock(PlayerID id)
		{
			m_locked.Add(id);
		}

		/// <summary>
		/// Releases the players taken, all of them or all but the current (last) opponent.
		/// </summary>
		public void UnlockRemainingPlayers(bool includeCurrent)
		{
			int release = includeCurrent ? m_locked.Count : Math.Max(0, m_locked.Count - 1);
			for (int i = 0; i < release; i++)
			{
				DBG.Log("Matchmaker: released player " + m_locked[i].id, DBG.LogSeverity.INFO, DBG.Category.Server);
			}
			m_locked.RemoveRange(0, release);
		}
	}

	/// <summary>
	/// A troop deployment recorded in a live battle; replaying deploys the same troop again.
	/// </summary>
	public class TroopDeployCommand : IReplayCommand
	{
		private TroopRequest m_request;

		public TroopDeployCommand(TroopRequest request)
		{
			m_request = request;
		}

		public void Execute()
		{
			Main main = Main.GetInstance();
			EntityController troop = main.DeployTroopByModel(m_request.model, m_request.position, main.GetCurrentPlayerModel(), m_request.master);
			main.battleMgr.OnTroopDeployed(troop, m_request);
		}
	}

	private class Wait
	{
		public int ticksLeft;
		public Action action;
	}

	/// <summary>
	/// Bumped on every world load (Main.ResetForNewWorldLoad).
	/// </summary>
	public static int battleCounter;

	public Matchmaker matchmaker;

	private BattleConfig m_config;
	private bool m_raging;
	private bool m_finishing;
	private int m_finishTicksLeft;
	private bool m_playerStartedAttack;
	private int m_battleTicks;
	private int m_buildingsAtStart;
	private bool m_townHallAtStart;
	private int m_destroyedPercent;
	private bool m_townHallDestroyed;
	private int m_victoryCount;
	private int m_troopsDeployed;
	private int m_paratroopersDeployed;
	private int m_defendersCreated;
	private List<TagEnum> m_generalsActivated = new List<TagEnum>();
	private TagEnum m_battleLifetimeStat = TagEnum.none;
	private KeyValuePair<TagEnum, int> m_bonusCollectible;
	private List<Wait> m_waits = new List<Wait>();

	public void Init()
	{
		matchmaker = new Matchmaker();
		Reset();
	}

	/// <summary>
	/// Clears the battle's state and results; the config stays until ResetBattleConfig.
	/// </summary>
	public void Reset()
	{
		m_raging = false;
		m_finishing = false;
		m_finishTicksLeft = 0;
		m_playerStartedAttack = false;
		m_battleTicks = 0;
		m_buildingsAtStart = 0;
		m_townHallAtStart = false;
		m_destroyedPercent = 0;
		m_townHallDestroyed = false;
		m_victoryCount = 0;
		m_troopsDeployed = 0;
		m_paratroopersDeployed = 0;
		m_defendersCreated = 0;
		m_generalsActivated.Clear();
		m_battleLifetimeStat = TagEnum.none;
		m_bonusCollectible = default(KeyValuePair<TagEnum, int>);
		m_waits.Clear();
	}

	public void ResetBattleConfig()
	{
		m_config = null;
	}

	public void Shutdown()
	{
		matchmaker.UnlockRemainingPlayers(true);
		Reset();
	}

	public void Start(BattleConfig config, PlayerStatusModel defenderStatus = null, AttackHistoryData history = null)
	{
		Main main = Main.GetInstance();
		// Cached only while still at home, so going from battle to battle keeps the home base.
		main.CacheHomeObjects();
		Reset();
		m_config = config;
		GlobalVars.noOpponentFound = false;
		if (config.isAttackingRealPerson)
		{
			matchmaker.Lock(config.playerId);
		}

		main.SetCurrentPlayState(config.gameState);

		// The home world is left through exactly one ResetForNewWorldLoad (the map file load
		// does its own): the home camps leaving hand their army to TroopMgr for this world.
		if (!config.isReplay && !string.IsNullOrEmpty(config.localMapLoadId))
		{
			config.defenderModel = new PlayerModel();
			Util.SetGlobalRandomSeed(config.startingRandomSeed);
			main.LoadJustWorldByFile(config.defenderModel, config.localMapLoadId);
			return;
		}
		main.ResetForNewWorldLoad();
		if (config.isReplay)
		{
			StartReplayWorld(config);
		}
		else
		{
			main.GetServer().GetPlayerData(config.playerId, data => StartServerPlayerWorld(config, data));
		}
	}

	private void StartReplayWorld(BattleConfig config)
	{
		GlobalVars.isInReplayInitialization = true;
		Util.SetGlobalRandomSeed(config.replay.data.GetStartingRandomSeed());
		List<EntityController> entities = new List<EntityController>();
		foreach (Dictionary<string, object> objectData in config.replay.data.initialWorldObjects)
		{
			entities.Add(GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string)objectData["entityId"]), config.defenderModel, objectData));
		}
		Main.GetInstance().InitializeNewWorld(config.defenderModel, entities, () => { GlobalVars.isInReplayInitialization = false; });
	}

	/// <summary>
	/// Builds the defender from what the server holds for the player; with nothing there, no
	/// opponent was found and the player goes home.
	/// </summary>
	private void StartServerPlayerWorld(BattleConfig config, Dictionary<string, object> data)
	{
		if (m_config != config)
		{
			return;
		}
		Main main = Main.GetInstance();
		Dictionary<string, object> blobs = data != null ? data["blobs"] as Dictionary<string, object> : null;
		if (blobs == null)
		{
			DBG.Log("No battle data for player " + config.playerId.id, DBG.LogSeverity.WARN, DBG.Category.Server);
			GlobalVars.noOpponentFound = true;
			GlobalVars.inStartPlayerAttack = false;
			main.GoHomeFromBattle();
			return;
		}

		config.serverModelData = data;
		config.defenderModel = new PlayerModel();
		config.defenderModel.LoadData(Util.JsonDeserialize<object>((string)blobs[ServerDataTransferNXMREST.BlobTypeToServerString(Player.PlayerBlobType.Model)]));
		Util.SetGlobalRandomSeed(config.startingRandomSeed);

		List<EntityController> entities = new List<EntityController>();
		Dictionary<string, object> objects = Util.JsonDeserialize<object>((string)blobs[ServerDataTransferNXMREST.OBJECTS]) as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> entry in objects)
		{
			Dictionary<string, object> objectData = Util.JsonDeserialize<Dictionary<string, object>>((string)entry.Value);
			TagEnum tag = Tag.GetTagFromString((string)objectData["entityId"]);
			if (tag != TagEnum.Unknown)
			{
				entities.Add(GameObjectFactory.CreateEntityByConfig(tag, config.defenderModel, objectData));
			}
		}
		main.InitializeNewWorld(config.defenderModel, entities, () => { });
	}

	public BattleConfig GetBattleConfig()
	{
		return m_config;
	}

	public Main.GamePlayState GetBattleState()
	{
		return m_config != null ? m_config.gameState : Main.GamePlayState.Home;
	}

	public bool IsWorldWar()
	{
		return m_config != null && m_config.isWorldWar;
	}

	public PlayerModel GetAttackerModel()
	{
		return m_config != null ? m_config.attackerModel : null;
	}

	public PlayerModel GetDefenderModel()
	{
		return m_config != null ? m_config.defenderModel : null;
	}

	public void SignalBattleStart(BattleStartReason reason)
	{
		DBG.Log("Battle started: " + reason);
		m_raging = true;
		m_finishing = false;
		m_battleTicks = 0;
		// Counted with the fallen: the cast that starts a battle has already hit.
		m_buildingsAtStart = CountDefenderBuildings(TagEnum.building, true);
		m_townHallAtStart = CountDefenderBuildings(TagEnum.town_hall, true) > 0;
	}

	public void SetPlayerStartAttack()
	{
		m_playerStartedAttack = true;
	}

	public bool DidPlayerStartAttack()
	{
		return m_playerStartedAttack;
	}

	public bool IsBattleRaging()
	{
		return m_raging;
	}

	public bool IsFinishingBattle()
	{
		return m_finishing;
	}

	/// <summary>
	/// Ends the combat: the post-battle phase runs for POST_BATTLE_DURATION, then the battle is
	/// complete.
	/// </summary>
	public void EndBattle()
	{
		if (!m_raging)
		{
			return;
		}
		m_raging = false;
		m_finishing = true;
		m_finishTicksLeft = Mathf.RoundToInt(GlobalVars.POST_BATTLE_DURATION / Time.fixedDeltaTime);
	}

	/// <summary>
	/// The battle clock: deterministic waits, the results while combat runs, the end when every
	/// defender building is down or BATTLE_DURATION has run, and the completion after the
	/// post-battle phase.
	/// </summary>
	public void FixedUpdate()
	{
		for (int i = m_waits.Count - 1; i >= 0; i--)
		{
			Wait wait = m_waits[i];
			wait.ticksLeft--;
			if (wait.ticksLeft <= 0)
			{
				m_waits.RemoveAt(i);
				wait.action();
			}
		}

		Main main = Main.GetInstance();
		if (m_config == null || main.IsAtPeacefulHome())
		{
			return;
		}

		if (m_raging)
		{
			m_battleTicks++;
			UpdateResults();
			if ((m_buildingsAtStart > 0 && m_destroyedPercent >= 100) || m_battleTicks * Time.fixedDeltaTime >= GlobalVars.BATTLE_DURATION)
			{
				EndBattle();
			}
		}
		else if (m_finishing)
		{
			m_finishTicksLeft--;
			if (m_finishTicksLeft <= 0)
			{
				CompleteBattle();
			}
		}
	}

	private void CompleteBattle()
	{
		Main main = Main.GetInstance();
		m_finishing = false;
		GlobalVars.isInBattleCompletion = true;
		DBG.Log("Battle complete: " + m_destroyedPercent + "% destroyed, " + m_victoryCount + " stars");
		if (!main.IsInReplay() && main.GetReplay() != null)
		{
			main.EndLocalReplayRecording(true);
			main.SaveReplay(ahd => { });
		}
	}

	/// <summary>
	/// Stars: one for half the buildings destroyed, one for the town hall, one for all of them.
	/// </summary>
	private void UpdateResults()
	{
		int remaining = CountDefenderBuildings(TagEnum.building, false);
		m_destroyedPercent = m_buildingsAtStart > 0 ? (m_buildingsAtStart - remaining) * 100 / m_buildingsAtStart : 0;
		m_townHallDestroyed = m_townHallAtStart && CountDefenderBuildings(TagEnum.town_hall, false) == 0;
		m_victoryCount = (m_destroyedPercent >= 50 ? 1 : 0) + (m_townHallDestroyed ? 1 : 0) + (m_destroyedPercent >= 100 ? 1 : 0);
	}

	private int CountDefenderBuildings(TagEnum tag, bool withFallen)
	{
		PlayerModel defender = GetDefenderModel();
		int count = 0;
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec != null && ec.pm == defender && (withFallen || !ec.IsDead()) && Tag.HasTag(ec, tag))
			{
				count++;
			}
		}
		return count;
	}

	public int GetVictoryCount()
	{
		return m_victoryCount;
	}

	public bool DidTownHallGetDestroyed()
	{
		return m_townHallDestroyed;
	}

	/// <summary>
	/// The lifetime stat a battle credits instead of the campaign counters; no battle config names
	/// one, so it stays none.
	/// </summary>
	public TagEnum GetBattleLifetimeStat()
	{
		return m_battleLifetimeStat;
	}

	/// <summary>
	/// The collectible a victory gives; nothing in a battle grants one, so it stays empty.
	/// </summary>
	public KeyValuePair<TagEnum, int> GetBonusCollectible()
	{
		return m_bonusCollectible;
	}

	public void FillInReplaySummary(Replay.Summary summary)
	{
		summary.victoryCount = m_victoryCount;
		summary.destroyedPercent = m_destroyedPercent;
		summary.townHallDestroyed = m_townHallDestroyed;
		summary.troopsDeployed = m_troopsDeployed;
		summary.paratroopersDeployed = m_paratroopersDeployed;
		summary.defendersCreated = m_defendersCreated;
		summary.generalsActivated = m_generalsActivated.Count;
		summary.battleTicks = m_battleTicks;
	}

	public AttackHistoryData GetAttackHistoryData()
	{
		AttackHistoryData ahd = new AttackHistoryData();
		ahd.attacker = m_config.attackerModel.GetPlayerID();
		ahd.attackee = m_config.playerId;
		ahd.attackTime = Main.getTime();
		ahd.isWorldWar = m_config.isWorldWar;
		return ahd;
	}

	/// <summary>
	/// A live deployment is recorded for the replay and starts the battle.
	/// </summary>
	public void OnTroopDeployed(EntityController troop, TroopRequest request)
	{
		Main main = Main.GetInstance();
		m_troopsDeployed++;
		if (!main.IsInReplay())
		{
			main.AddReplayCommand(new TroopDeployCommand(request));
			SetPlayerStartAttack();
		}
		if (!m_raging && !m_finishing)
		{
			SignalBattleStart(BattleStartReason.TroopDeploy);
		}
	}

	public void DeployParatrooper()
	{
		m_paratroopersDeployed++;
	}

	public void RecordDefenderCreation()
	{
		m_defendersCreated++;
	}

	public void RecordGeneralDefenseActivation(EntityController general)
	{
		m_generalsActivated.Add(general.entityId);
	}

	/// <summary>
	/// Runs the action after the given time counted in fixed-update ticks, so a replay runs it on
	/// the same tick.
	/// </summary>
	public void WaitSecondsDeterministic(float seconds, Action action)
	{
		Wait wait = new Wait();
		wait.ticksLeft = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.fixedDeltaTime));
		wait.action = action;
		m_waits.Add(wait);
	}

	public int GetHighestGarrisonDefenderLevel()
	{
		return GetDefenderModel().GetTroopLevel(TagEnum.defender_soldier);
	}

	public int GetForestDefendersLevel()
	{
		return GetDefenderModel().GetTroopLevel(TagEnum.defender_cavalry);
	}

	public int GetHighestHeavyTankDefenderLevel()
	{
		return GetDefenderModel().GetTroopLevel(TagEnum.defender_heavytank);
	}

	public int GetHighestMercIndustrialHeavyTankDefenderLevel()
	{
		return GetDefenderModel().GetTroopLevel(TagEnum.defender_merc_industrial_heavytank);
	}

	public int GetUniqueUnitDefenderLevel()
	{
		PlayerModel defender = GetDefenderModel();
		return Mathf.Max(defender.GetTroopLevel(TagEnum.defender_unique_soldier),
			Mathf.Max(defender.GetTroopLevel(TagEnum.defender_unique_archer), defender.GetTroopLevel(TagEnum.defender_unique_cavalry)));
	}
}
