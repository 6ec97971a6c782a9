/*
 * Starts each kind of battle or base visit by building a fresh BattleConfig in
 * m_currentBattleConfig and passing it to battleMgr.Start, then saves the finished attack to the
 * server and brings the player back home. The Start methods for real opponents share the
 * GlobalVars.inStartPlayerAttack guard, clear m_replay and flush persistence queues first. After a
 * battle, SaveReplay uploads attack history and league data, and GoHomeFromBattle picks the
 * streaming-replay, replay-or-visit or completed-battle path; the last goes through GoBackHome,
 * which rebuilds the home world, updates quest and streak stats and then calls CleanupFromBattle.
 * The HUD functions refresh labels, resource bars and the league sprite from the player and status
 * models.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Collections;
using System.Security.Cryptography;

public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Campaign-style attack on a locally loaded map: no home troops are gathered, no replay is
    /// kept and decisions aren't timed. Unlike the real-opponent starts it has no
    /// inStartPlayerAttack guard and no persistence flush.
    /// </summary>
    public void StartPredefinedSingleplayMapAttack_PredefinedTroops( string mapName, bool isCTWEvent = false, string ftue = "" )
	{
		m_replay = null;

		m_currentBattleConfig = new BattleConfig();
		m_currentBattleConfig.gatherHomeTroops = false;
		m_currentBattleConfig.saveReplay = false;
		m_currentBattleConfig.timedDecision = false;
		
		m_currentBattleConfig.localMapLoadId = mapName;
		m_currentBattleConfig.attackerModel = pm;
		m_currentBattleConfig.gameState = GamePlayState.Attack_Single_Player;
		// A new PlayerID is filled from pm's name and id rather than pointing at pm.id, so later
		// changes to the config's playerId don't touch the player model.
		m_currentBattleConfig.playerId = new PlayerID();
		m_currentBattleConfig.playerId.name = pm.id.name;
		m_currentBattleConfig.playerId.id = pm.id.id;
		m_currentBattleConfig.isSinglePlayerAttack = true;
        m_currentBattleConfig.isCTWEvent = isCTWEvent;
        m_currentBattleConfig.ftue = ftue;

        battleMgr.Start( m_currentBattleConfig );
	}

	/// <summary>
	/// Runs a local map as if it were a multiplayer attack for combat testing. Because saveReplay
	/// is true and isFakeMultiplayerAttack is set, SaveReplay still uploads this battle, but its
	/// league update is skipped.
	/// </summary>
	public void StartFakeMultiplayerAttack( string mapName )
	{
		m_replay = null;
		GlobalVars.isDoingCombatTest = true;
		
		m_currentBattleConfig = new BattleConfig();
		m_currentBattleConfig.gatherHomeTroops = false;
		m_currentBattleConfig.saveReplay = true;
		m_currentBattleConfig.timedDecision = true;
		
		m_currentBattleConfig.localMapLoadId = mapName;
		m_currentBattleConfig.attackerModel = pm;
		m_currentBattleConfig.gameState = GamePlayState.Attack_Multi_Player;
		m_currentBattleConfig.playerId = new PlayerID();
		m_currentBattleConfig.playerId.name = pm.id.name;
		m_currentBattleConfig.playerId.id = pm.id.id;
		m_currentBattleConfig.isFakeMultiplayerAttack = true;
        
        battleMgr.Start( m_currentBattleConfig );
	}

    /// <summary>
    /// Returns the single tilesetter entity, or null when there are none or more than one; with two
    /// tilesetters the caller gets null rather than an arbitrary pick.
    /// </summary>
    public EntityController GetExtraMapDataController()
    {
        ReadOnlyCollection<EntityController> tilesetters = tagQuery.Get(TagEnum.tilesetter);

        if(tilesetters.Count == 0 || tilesetters.Count > 1)
        {
            return null;
        }

        return tilesetters[0];
    }

    /// <summary>
    /// Makes sure exactly one tilesetter entity exists. With exactly one nothing changes; with none
    /// a new one is made; with two or more every one is removed from the simulation and deleted,
    /// and a single fresh one replaces them.
    /// </summary>
    public void InitExtraMapDataController()
    {
        ReadOnlyCollection<EntityController> tilesetters = tagQuery.Get(TagEnum.tilesetter);
        // A copy is iterated so deleting entities can't disturb the iteration if removal also
        // changes the collection behind tilesetters.
        List<EntityController> toDelete = new List<EntityController>(tilesetters);

        EntityController ec = null;
        bool makeOne = false;

        //check to see if it's aleady there, there should only be one
        //if it's not there, make one
        if (tilesetters.Count >= 2)
        {
            DBG.Log("More than one extra map data object detected, deleting all and remaking", DBG.LogSeverity.SEVERE);
            foreach (EntityController tilesetter in toDelete)
            {
                GetInstance().RemoveFromSimulation(tilesetter);
                GetInstance().DeleteGameObject(tilesetter);
                makeOne = true;
            }
        }
        else if(tilesetters.Count == 0)
        {
            makeOne = true;
        }

        if (makeOne)
        {
            // The new tilesetter is created for the local player model, marked safe to persist at
            // its position, set to the "default" tileset, and only then added to the simulation
            // and inserted as an entity.
            ec = GameObjectFactory.CreateEntityByConfig(TagEnum.tilesetter, GetInstance().pm);
            ec.isobody.MarkPositionSafeForPersistence();
            ec.SetTileset("default");
            GetInstance().AddToSimulation(ec);
            GetInstance().InsertEntity(ec);
        }
    }

	/// <summary>
	/// Starts an attack on another player's base. When inStartPlayerAttack is already true the call
	/// does nothing, so a second tap while a battle is starting can't launch a second one.
	/// </summary>
	public void StartPlayerAttack( PlayerID playerId, int[] rating_deltas = null, PlayerStatusModel psm = null, bool isRevenge = false, int loss_rating_delta  = 0 )
	{
		if( !GlobalVars.inStartPlayerAttack )
		{
			m_replay = null;
			GlobalVars.inStartPlayerAttack = true;
            // Pending persistence is flushed before the battle config is built, so home state is
            // written out before the attack takes over the world.
            FlushPersistenceQueues();
			
			m_currentBattleConfig = new BattleConfig();
            // The battle's random seed comes from the current time, cast to int.
            m_currentBattleConfig.startingRandomSeed = (int)getTime();
			m_currentBattleConfig.isAttackingRealPerson = true;
			m_currentBattleConfig.gatherHomeTroops = true;
			m_currentBattleConfig.saveReplay = true;
			m_currentBattleConfig.timedDecision = true;
			m_currentBattleConfig.playerId = playerId;
			m_currentBattleConfig.attackerModel = pm;
			m_currentBattleConfig.gameState = GamePlayState.Attack_Multi_Player;
			// rating_deltas and loss_rating_delta are stored unchanged for battleMgr; a null
			// rating_deltas is passed through as null.
			m_currentBattleConfig.rating_deltas = rating_deltas;
			m_currentBattleConfig.loss_rating_delta = loss_rating_delta;
			m_currentBattleConfig.isRevenge = isRevenge;
			
			battleMgr.Start( m_currentBattleConfig, psm );
		}
	}

    /// <summary>
    /// Same setup as StartPlayerAttack without rating data, plus the world war flags.
    /// SetPlayerStartAttack is called straight after Start, which matters because SaveReplay
    /// uploads nothing unless battleMgr.DidPlayerStartAttack returns true.
    /// </summary>
    public void StartWorldWarPlayerAttack(PlayerID playerId, PlayerStatusModel psm = null)
    {
        if (!GlobalVars.inStartPlayerAttack)
        {
            m_replay = null;
            GlobalVars.inStartPlayerAttack = true;
            FlushPersistenceQueues();

            m_currentBattleConfig = new BattleConfig();
            m_currentBattleConfig.startingRandomSeed = (int)getTime();
            m_currentBattleConfig.isAttackingRealPerson = true;
            m_currentBattleConfig.gatherHomeTroops = true;
            m_currentBattleConfig.saveReplay = true;
            m_currentBattleConfig.timedDecision = true;
            m_currentBattleConfig.playerId = playerId;
            m_currentBattleConfig.attackerModel = pm;
            m_currentBattleConfig.gameState = GamePlayState.Attack_Multi_Player;
            m_currentBattleConfig.isWorldWar = true;
            // The world war base layout is switched on globally; GoHomeFromBattle and GoBackHome
            // set it back to false.
            GlobalVars.useWorldWarLayout = true;

            battleMgr.Start(m_currentBattleConfig, psm);
			battleMgr.SetPlayerStartAttack();
        }
    }
	
	/// <summary>
	/// Opens another player's base for viewing only: no home troops, no replay, no timer, state
	/// Visit. Any open world war view is hidden and input is told a window opened before the guard,
	/// so those two steps run even when the visit itself is refused.
	/// </summary>
	public void StartPlayerVisit( PlayerID playerId, bool isWorldWar = false )
	{
        if (WinMgr.GetInstance().IsWorldWarActive())
        {
            WinMgr.GetInstance().HideWorldWar();
        }

        GetInstance().GameInput.OnOpenWindow();

        // A visit is refused while another battle start is in progress or while the map editor is
        // open.
        if ( !GlobalVars.inStartPlayerAttack && !GlobalVars.inMapEditorMode )
		{
			m_replay = null;
			if(!isWorldWar)
			{
				// The loading bar is registered only for ordinary visits; world war visits skip
				// it.
				WinMgr.GetInstance().RegisterLoadingBar( 5 );
			}
			GlobalVars.inStartPlayerAttack = true;
            FlushPersistenceQueues();
			
			m_currentBattleConfig = new BattleConfig();
			m_currentBattleConfig.isVisiting = true;
			m_currentBattleConfig.isAttackingRealPerson = false;
			m_currentBattleConfig.gatherHomeTroops = false;
			m_currentBattleConfig.saveReplay = false;
			m_currentBattleConfig.timedDecision = false;
			m_currentBattleConfig.playerId = playerId;
			m_currentBattleConfig.attackerModel = pm;
			m_currentBattleConfig.isVisiting = true;
		    m_currentBattleConfig.isWorldWar = isWorldWar;
			m_currentBattleConfig.gameState = GamePlayState.Visit;
		    GlobalVars.useWorldWarLayout = isWorldWar;

            battleMgr.Start( m_currentBattleConfig );
		}
	}

	/// <summary>
	/// Friendly challenge battle against a given base layout. It saves a replay like a real attack,
	/// but the non-null challengeMessage makes SaveReplay skip the league update once the server
	/// answers.
	/// </summary>
	public void StartFriendlyBattle( PlayerID playerId, int baseLayout, bool isWorldWar, ChallengeMessage challengeMessage )
	{
		if( !GlobalVars.inStartPlayerAttack )
		{
			m_replay = null;
			GlobalVars.inStartPlayerAttack = true;
			FlushPersistenceQueues();
			
			m_currentBattleConfig = new BattleConfig();
			m_currentBattleConfig.startingRandomSeed = (int)getTime();
			m_currentBattleConfig.isAttackingRealPerson = true;
			m_currentBattleConfig.gatherHomeTroops = true;
			m_currentBattleConfig.saveReplay = true;
			m_currentBattleConfig.timedDecision = true;
			m_currentBattleConfig.playerId = playerId;
			m_currentBattleConfig.attackerModel = pm;
			m_currentBattleConfig.gameState = GamePlayState.Attack_Friendly_Battle;
			m_currentBattleConfig.isRevenge = false;
			m_currentBattleConfig.baseLayout = baseLayout;
			m_currentBattleConfig.isWorldWar = isWorldWar;
			m_currentBattleConfig.challengeMessage = challengeMessage;
			GlobalVars.useWorldWarLayout = isWorldWar;
			battleMgr.Start( m_currentBattleConfig );
		}
	}

	/// <summary>
	/// Number of fixed updates counted so far; replay commands are stamped with this frame count.
	/// </summary>
	public int GetFixedUpdateCount()
    {
        return m_fixedUpdateCount;
    }

    /// <summary>
	/// If a replay is recorded for storing on the server this function will write the end of battle command into the replay 
    /// and insert the time stamp of the last fixed update in the replay as the end time.  It'll also write the results of 
    /// the battle into the replay body.
	/// </summary>
	public void EndLocalReplayRecording( bool includesPostBattleDuration )
	{   
        // With includesPostBattleDuration the post-battle frames are subtracted so the end command
        // falls where the fight stopped. For example, with POST_BATTLE_DURATION 3 and a
        // fixedDeltaTime of 0.02 the cast gives 150 frames, so a count of 1000 stamps the end at
        // frame 850.
        int battleFrameNumber = this.m_fixedUpdateCount;
        if (includesPostBattleDuration)
        {
            battleFrameNumber = this.m_fixedUpdateCount - (int)(GlobalVars.POST_BATTLE_DURATION/Time.fixedDeltaTime);
        }

		// m_replay is dereferenced without a check, so a replay must be recording when this is
		// called.
		m_replay.data.AddCommand( new EndBattleCommand( false, 0 ), battleFrameNumber );
		battleMgr.FillInReplaySummary( m_replay.summary );
	}

	public Replay GetReplay()
	{
		return m_replay;
	}

    /// <summary>
    /// Returns -1 when no replay is held, otherwise the replay's own unique id.
    /// </summary>
    public int GetCurrentReplayId()
    {
        if(m_replay != null)
        {
            return m_replay.GetUniqueId();
        }
        return -1;
    }

	/// <summary>
	/// The default completion marks special deals for refresh. The replay-or-visit path sets the
	/// same flag directly, so both paths refresh deals.
	/// </summary>
	public void GoHomeFromBattle()
	{
		GoHomeFromBattle( () => { SpecialDealMgr.instance.refreshSpecialDealsFlag = true;} );
	}

    /// <summary>
    /// Uploads the attack history and replay of the battle just played and reports the result
    /// through OnComplete. Each early exit calls OnComplete(null); otherwise OnComplete gets the
    /// AttackHistoryData once the server callback runs.
    /// </summary>
    public void SaveReplay( Action<AttackHistoryData> OnComplete  )
    {
        using( ScopeProfiler profiler = new ScopeProfiler( "Main.SaveReplay" ) )
        {
            // Nothing is saved without a battle manager, during the tutorial, or when the current
            // state is a replay or a visit.
            if (battleMgr == null || pm.IsInFTUE() || m_currentPlayState == GamePlayState.Replay || m_currentPlayState == GamePlayState.Visit)
            {
                //we don't have everything we need, so just return
                OnComplete(null);
                return;
            }

            bool playerStartedAttack = battleMgr.DidPlayerStartAttack();

            // The player must be logged in, the config must still ask for a replay, and the player
            // must have actually started the attack.
            if (!IsLoggedIn() || m_currentBattleConfig == null || (!m_currentBattleConfig.saveReplay) || !playerStartedAttack)
            {
                OnComplete(null);
                return;
            }

            // Only attacks on real players and fake multiplayer tests are stored; campaign maps
            // and visits stop here.
            if (!m_currentBattleConfig.isAttackingRealPerson && !m_currentBattleConfig.isFakeMultiplayerAttack)
            {
                OnComplete(null);
                return;
            }

            AttackHistoryData ahd = GetInstance().battleMgr.GetAttackHistoryData();

            // The stored record is tagged with the replay's id and the replay data version, the
            // version being written both as a number and as its string form.
            ahd.replayId = m_replay.GetUniqueId();
            ahd.replayVer = GlobalVars.ReplayDataVersion;
            ahd.gameDataVersion = Convert.ToString(GlobalVars.ReplayDataVersion);

            // saveReplay is cleared before the request is sent, so a second SaveReplay for the
            // same battle returns null at the guard above instead of inserting the history twice.
            m_attackHistoryDirty = true;
            m_currentBattleConfig.saveReplay = false;
            m_server.InsertAttackHistory(player.id, ahd, m_replay, (data) =>
            {
                DBG.Log("Attack history save complete");
                bool isPlayingChallenge = (m_currentBattleConfig.challengeMessage != null);

                // League, world war and URL data from the server are read only for real,
                // non-challenge battles and only when the server returned data.
                if (!isPlayingChallenge && !m_currentBattleConfig.isFakeMultiplayerAttack && data != null)
                {
                    if (!GlobalVars.LeagueDebug)
                    {
                        int leagueId = -1;
                        int leagueDivision = -1;
                        int leagueSeason = -1;

                        // Each value is unboxed with an (int) cast, which requires the boxed value
                        // to be an int exactly. If any of the three keys is missing all three stay
                        // -1.
                        if (data.ContainsKey("leagueId") && data.ContainsKey("leagueDivision") && data.ContainsKey("leagueSeason"))
                        {
                            //convert tallied data over to the plaer
                            leagueId = (int)data["leagueId"];
                            leagueDivision = (int)data["leagueDivision"];
                            leagueSeason = (int)data["leagueSeason"];
                        }

                        // The player joins the league the server reports whenever id or division
                        // differs. With the keys missing and the player in league 3, this calls
                        // JoinLeague(-1, -1, -1).
                        if (pm.GetLeague().id != leagueId || pm.GetLeague().division != leagueDivision)
                        {
                            LeagueMgr.instance.JoinLeague(leagueId, leagueDivision, leagueSeason);
                        }
                    }

                    if (ahd.isWorldWar)
                    {
                        if (data.ContainsKey("overflow"))
                        {
                            bool overflow = Convert.ToBoolean(data["overflow"]);

                            // The command post overflow tutorial is flagged only when the server
                            // reports overflow and the player already has the world war victory
                            // loot stat.
                            if (overflow && GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_WORLD_WAR_VICTORY_LOOT) > 0)
                            {
                                WinMgr.GetInstance().showCommandPostOverflowFTUE = true;
                            }
                        }
                    }

                    if (data.ContainsKey("replayUrl"))
                    {
                        // The replay URL from the server is what TryShareReplay needs; without it
                        // sharing is refused.
                        ahd.replayUrl = (String)data["replayUrl"];
                    }
                }

                OnComplete(ahd);
            });
        }
    }

	/// <summary>
	/// Leaves a battle, replay or visit and rebuilds the home world. Three paths follow: streaming
	/// replay mode runs m_OnReplayComplete, replay or visit reloads home directly, and a completed
	/// battle goes through GoBackHome. OnComplete is passed only to the completed-battle path.
	/// </summary>
	public void GoHomeFromBattle( Action OnComplete )
	{
        using( ScopeProfiler profiler = new ScopeProfiler( "Main.GoHomeFromBattle" ) )
		{
            // During a soft reset the method returns at once: no loading bar, no cleanup, no
            // OnComplete and no matchmaker unlock.
            if (GlobalVars.isInSoftReset)
            {
                return;
            }
			
			if(!GetInstance().ShouldSaveInBattle())
			{
				m_byPassBattleConsumptionHistory = true;
			}

			// These checks run before m_currentPlayState is changed to Home below, so they still
			// see the battle state.
			if( !GetInstance().IsInReplay() && !GetInstance().IsVisiting() && !GetInstance().IsAtPeacefulHome() )
			{
				GlobalVars.returningFromBattle = true;
			}

            // Main menu music plays once the initial tutorial is finished; before that the
            // tutorial track plays.
            AudioMgr.Stream((GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0) ? TagEnum.audio_mgr_main_menu : TagEnum.audio_mgr_ftue);
            WinMgr.GetInstance().RegisterLoadingBar( 5f );
            WinMgr.GetInstance().SetLoadingWinActive( true );
            GlobalVars.isInBattleCompletion = false;
            WinMgr.GetInstance().hudWin.gameObject.SetActive( true );
			FlushPersistenceQueues();
			inputHandler.OnEndAttack();
			GameObject noTroopZoneRender = GameObject.Find("NoTroopZoneRender");
			if(noTroopZoneRender != null)
				GameObject.Find("NoTroopZoneRender").SetActive(false);
			
			//---------------REPLAY-----------------------
			if( GlobalVars.isInStreamingReplayMode )
			{
				if (m_OnReplayComplete != null)
				{
					m_OnReplayComplete();
				}

				m_replay = null;
			}
			else
			{
				m_replay = null;

				// Replays and visits don't change the home base, so home is restored without
				// spending troops or saving the player model.
				if ( m_currentPlayState == GamePlayState.Replay || IsVisiting() )
				{
					
					// Read before the state is switched to Home, for use in the alliance tutorial
					// check further down.
					bool isVisiting = IsVisiting();
					m_currentPlayState = GamePlayState.Home;
					WinMgr.GetInstance().PrepareUIForDefaultPlay();

					WinMgr.GetInstance().StartLoadingBarStep("go_home_from_visit", 2.5f);
					ChangeTileset("default");
					citizenManager.Reset();
					pm.ResetNonPersistentStats();
					pm.ClearAllianceLevel();
					// Non-persistent bonuses are reloaded using the world war flag of the battle
					// just left, before that flag is cleared on the next line.
					pm.LoadNonPersistentBonuses( battleMgr.IsWorldWar() );
					GlobalVars.useWorldWarLayout = false;
					WinMgr.GetInstance().FinishLoadingBarStep("go_home_from_visit");

                    WinMgr.GetInstance().StartLoadingBarStep( "populate_world_from_visit", 2.5f );
                    // The world is reset, home objects are restored asynchronously, and the new
                    // world is initialised from them; cleanup runs only inside the last callback,
                    // after the world exists.
                    ResetForNewWorldLoad();
                    RestoreHomeObjects( ( List<EntityController> worldObjects ) => {
                        InitializeNewWorld( pm, worldObjects, () => {
							GetInstance().pm.TryLoadCommandPostLoot();
                            WinMgr.GetInstance().FinishLoadingBarStep( "populate_world_from_visit" );
                            GetInstance().worldWarMgr.GoHomeFromWar();
                            CleanupFromBattle();
                        } );
                    } );
					if(isVisiting)
					{
						RailsMgr.Instance.TryAllianceFTUE();
					}

                    SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
                }
				else // go home normally after a completed battle
				{
					// Only a battle that gathers the home troops spends from the home army: the
					// troops spent leave the home camps and are the army to retrain.
					Dictionary<TagEnum, int> spentTroops = null;
					// Retrain data and a player model save happen only when ShouldSaveInBattle is
					// true; otherwise spentTroops stays null and GoBackHome spends nothing from
					// the camps.
					if(GetInstance().ShouldSaveInBattle())
					{
						if (m_currentBattleConfig.gatherHomeTroops)
						{
							spentTroops = troopMgr.GetSpentTroops();
							GetInstance().pm.SetRetrainArmy( GetInstance().troopMgr.GetCurrentTroops(), spentTroops );
						}
						GetInstance().pm.SetRetrainSpells();
						GetInstance().SavePlayerModel();
					}

                    // Star bonus progress grows by the battle's victory count only for real
                    // multiplayer-style battles outside world war, and only while the bonus isn't
                    // on cooldown.
                    if (!GetInstance().IsInSinglePlayerAttack() &&
                        !battleMgr.IsWorldWar() &&
                        !GetInstance().pm.IsStarBonusOnCooldown())
                    {
                        GetInstance().pm.AddStarBonusProgress(battleMgr.GetVictoryCount());
                        WinMgr.GetInstance().hudWin.UpdateVictoryStarDisplay();

                    }

                    // The war tutorial is expected after a world war battle when either the glory
                    // or the victory loot tutorial stat is still below 1.
                    m_willSeeWarFTUE = battleMgr.IsWorldWar() && (pm.GetTotalStat(TagEnum.STAT_FTUE_GLORY) < 1 || pm.GetTotalStat(TagEnum.STAT_FTUE_WORLD_WAR_VICTORY_LOOT) < 1);
					WinMgr.GetInstance().StartLoadingBarStep( "go_home_from_battle", 5f );
                    GoBackHome(()=>
						{
						WinMgr.GetInstance().FinishLoadingBarStep("go_home_from_battle");
						GetInstance().pm.TryLoadCommandPostLoot();
                        GetInstance().worldWarMgr.GoHomeFromWar();
                        OnComplete();
                        }, spentTroops
					);
				}
			}

			// Matchmaker reservations are released on every path that gets this far, including
			// replays and visits.
			battleMgr.matchmaker.UnlockRemainingPlayers( true );	
		}
	}
	
	//moved this out of GoHomeFromBattle to make this a little easier to understand
	private void GoBackHome( Action OnComplete, Dictionary<TagEnum, int> spentTroops = null )
	{
        // Logged out, the whole game state is reset and reloaded from the "devStartingMap" file
        // instead of from the server.
        if (!IsLoggedIn())
        {
            WinMgr.GetInstance().PrepareUIForDefaultPlay();
            m_currentPlayState = GamePlayState.Home;
            ResetEverything();
            LoadEntireGameStateByFile("devStartingMap");
            OnComplete();
        }
        else
        {
            // Home defense happens inside the home world, so only the state changes and the
            // running sequence stops; no world reload is needed.
            if (m_currentPlayState == GamePlayState.Home_Defense)
            {
				SetCurrentPlayState( GamePlayState.Home );
				StopSequence();
				OnComplete();
                return;
            }

            ChangeTileset("default");
            WinMgr.GetInstance().PrepareUIForDefaultPlay();

            // The previous state is kept for the callback below, because m_currentPlayState is
            // Home by the time the world has finished loading.
            GamePlayState previousState = m_currentPlayState;
			m_currentPlayState = GamePlayState.Home;

            // Attack and defense history is reloaded with an empty completion callback, so nothing
            // here waits for it.
            LoadAttackAndDefenseHistory(()=>{});
			GlobalVars.useWorldWarLayout = false;

			if(GlobalVars.isResetting)
			{
                LoginPreparation();
            }
			else
			{
                ResetForNewWorldLoad();
                RestoreHomeObjects( ( List<EntityController> worldObjects ) =>
                    {
                        // Spent troops are taken out of the restored camp objects before
                        // InitializeNewWorld, so the new world starts with the reduced camps.
                        if ( spentTroops != null )
                        {
                            TroopMgr.SpendFromCamps( worldObjects, spentTroops );
                        }
                        InitializeNewWorld( pm, worldObjects, () =>
                            {
                                // Outcome stats, tutorial checks and saves apply only when leaving
                                // a real battle; a previous Replay or Visit state skips straight
                                // to cleanup.
                                if ( previousState != GamePlayState.Replay && previousState != GamePlayState.Visit )
                                {
                                    if ( !GlobalVars.noOpponentFound )
                                    {
                                        // A combat test counts as one campaign victory whatever
                                        // the result, and InCombatTest is cleared so the next
                                        // battle is scored normally.
                                        if ( InCombatTest )
                                        {
                                            GetInstance().pm.SimAdd( TagEnum.CAMPAIGN_VICTORIES, 1 );
                                            QuestMgr.AddLifetimeStat( TagEnum.campaign_victory, 1 );
                                            InCombatTest = false;
                                        }
                                        else if ( battleMgr.GetVictoryCount() > 0 )
                                        {
                                            if ( battleMgr.GetBattleState() == GamePlayState.Attack_Multi_Player )
                                            {
                                                QuestMgr.AddLifetimeStat( TagEnum.multiplayer_victory, 1 );
                                                QuestMgr.AddLifetimeStat( TagEnum.event_multiplayer_victory, 1 );
                                                QuestMgr.AddLifetimeStat( TagEnum.mp_star_count, battleMgr.GetVictoryCount() );
                                                QuestMgr.AddLifetimeStat( TagEnum.event_star_count, battleMgr.GetVictoryCount() );
                                                GetInstance().pm.AddNonPersistent( TagEnum.return_from_multiplayer_victory, 1 );

                                                if ( battleMgr.DidTownHallGetDestroyed() )
                                                {
                                                    QuestMgr.AddLifetimeStat( TagEnum.destroy_townhall, 1 );
                                                }

                                                QuestMgr.AddLifetimeStat( TagEnum.current_mp_win_streak, 1 );
                                            }
                                            else if ( battleMgr.GetBattleState() == GamePlayState.Attack_Single_Player )
                                            {
                                                // A single player battle without its own lifetime
                                                // stat (none or the default enum value) counts as a
                                                // campaign victory; otherwise only that battle's
                                                // stat is raised.
                                                if ( GetInstance().battleMgr.GetBattleLifetimeStat() == TagEnum.none || GetInstance().battleMgr.GetBattleLifetimeStat() == default(TagEnum) )
                                                {
                                                    GetInstance().pm.SimAdd( TagEnum.CAMPAIGN_VICTORIES, 1 );
                                                    QuestMgr.AddLifetimeStat( TagEnum.campaign_victory, 1 );
                                                }
                                                else
                                                {
                                                    QuestMgr.AddLifetimeStat( GetInstance().battleMgr.GetBattleLifetimeStat(), 1 );
                                                }
                                            }

                                            // Friendly battles give no collectibles and leave the
                                            // loss streak alone.
                                            if ( battleMgr.GetBattleState() != GamePlayState.Attack_Friendly_Battle )
                                            {
                                                int maxCollectibles = GetInstance().pm.GetTotalMaxStat( TagEnum.COLLECTIBLES );
                                                int collectibleCount = 0;
                                                KeyValuePair<TagEnum, int> bonusCollectible = battleMgr.GetBonusCollectible();

                                                if ( bonusCollectible.Key != default(TagEnum) )
                                                {
                                                    collectibleCount = GetInstance().pm.GetTotalStat( bonusCollectible.Key );
                                                    // Bonus collectibles are given one at a time and
                                                    // stop at the player's maximum. With a maximum of
                                                    // 10, 8 held and a bonus of 5, two are given and the
                                                    // loop breaks.
                                                    for ( int i = 0; i < bonusCollectible.Value; i++ )
                                                    {
                                                        if ( collectibleCount >= maxCollectibles )
                                                        {
                                                            break;
                                                        }

                                                        Collectible.GiveCollectible( bonusCollectible.Key, null, false, false, 1 );
                                                        collectibleCount++;
                                                    }
                                                }

                                                // A victory ends the loss streak.
                                                QuestMgr.SetLifetimeStat( TagEnum.current_loss_streak, 0 );
                                            }
                                        }
                                        else
                                        {
                                            // A defeat resets the multiplayer win streak only for
                                            // multiplayer attacks, but raises the loss streak for
                                            // every battle type, friendly battles included.
                                            if ( battleMgr.GetBattleState() == GamePlayState.Attack_Multi_Player )
                                            {
                                                QuestMgr.SetLifetimeStat( TagEnum.current_mp_win_streak, 0 );
                                            }

                                            QuestMgr.AddLifetimeStat( TagEnum.current_loss_streak, 1 );
                                        }
                                    }

                                    FTUEOnGoHome();

                                    // The upgrade-army tutorial runs once for a young-age player
                                    // outside world war who has reached the loss streak threshold;
                                    // STAT_FTUE_LOSS_STREAK is then raised so it won't run again.
                                    if ( !battleMgr.IsWorldWar() &&
                                         GetInstance().pm.GetAge() < GlobalVars.FTUEUpgradeArmyAgeThreshold &&
                                         GetInstance().pm.GetTotalStat( TagEnum.STAT_FTUE_LOSS_STREAK ) < 1 &&
                                         GetInstance().pm.GetLifetimeQuestStat( TagEnum.current_loss_streak ) >= GlobalVars.FTUEUpgradeArmyThreshold )
                                    {
                                        RailsMgr.Instance.Go( "upgrade_your_army", true );
                                        GetInstance().pm.SimAdd( TagEnum.STAT_FTUE_LOSS_STREAK, 1 );
                                    }

                                    // Retrain army and spells are validated against the rebuilt
                                    // home before the player model is saved.
                                    GetInstance().pm.ValidateRetrainArmy();
                                    GetInstance().pm.ValidateRetrainSpells();
                                    GetInstance().SavePlayerModel();
                                    GetInstance().m_server.CleanNonPlayerBatches();

                                    if ( !GlobalVars.isResetting )
                                    {
                                        SavePlayerState();
                                    }
                                }

                                CleanupFromBattle();
                                OnComplete();
                            } );
					} );
			}
		}
	}

    /// <summary>
    /// Resets the battle manager, its config and the spell manager. It is called only after the
    /// home world has been initialised, so world set-up can still read battle results.
    /// </summary>
    private void CleanupFromBattle()
    {
        battleMgr.Reset();
        battleMgr.ResetBattleConfig();
        SpellMgr.instance.Reset();
    }

    public void ToggleReplayMode()
    {
    }
	
	public bool IsAtPeacefulHome()
	{
		return m_currentPlayState == Main.GamePlayState.Home;
	}
	
	public bool IsCampaignMap()
	{
		return m_currentPlayState == Main.GamePlayState.Attack_Single_Player;
	}

	/// <summary>
	/// True when watching a replay whose defender id is -1, which marks a single player map. The
	/// defender model is dereferenced, so it must be set whenever a replay is active.
	/// </summary>
	public bool IsWatchingSinglePlayerReplay()
	{
		if(IsInReplay() && m_currentBattleConfig != null && m_currentBattleConfig.defenderModel.id.id == -1)
		{
			return true;
		}
			 
		return false;
	}

    /// <summary>
    /// Shares a replay link to chat. The checks run in order: chat connected, the sharing feature
    /// (and the world war variant) enabled, share cooldown over, then a replay URL present. Only
    /// the feature and cooldown checks show the player a message.
    /// </summary>
    public bool TryShareReplay( AttackHistoryData ahd )
    {
        if ( !pm.cm.IsChatConnected() )
        {
            return false;
        }

        if ( ( ahd != null && ahd.isWorldWar && !GlobalVars.shareWorldWarReplaysEnabled ) || !GlobalVars.shareReplaysEnabled )
        {
            GlobalMessage.Add( miscMessagesMgr.GetWithLoc( "service_unavailable_body" ) );
            return false;
        }

        if ( !pm.CanShareReplay() )
        {
            GlobalMessage.Add( String.Format( miscMessagesMgr.GetWithLoc( "replay_share_on_cooldown" ), UIMarkup.GetTimeString( pm.ReplayShareCooldownRemaining(), false ) ) );
            return false;
        }

        if ( ahd == null || string.IsNullOrEmpty( ahd.replayUrl ) )
        {
            DBG.Log( "Unable to share replay as attack history data was null, or did not contain a valid replay URL.", DBG.LogSeverity.WARN );
            return false;
        }

        // On success the leaderboard is hidden, the message is sent with the replay version as a
        // string, and the share time is recorded and saved so the cooldown starts.
        WinMgr.GetInstance().HideLeaderboard();
        WinMgr.GetInstance().SendReplayMessage( ahd, Convert.ToString( ahd.replayVer ) );
        pm.SetReplayShareTime();
        SavePlayerModel();
        return true;
    }

    public void SetCurrentPlayState(GamePlayState state)
    {
        m_currentPlayState = state;
    }

    public GamePlayState GetCurrentPlayState()
    {
        return m_currentPlayState;
    }

	/// <summary>
	/// During a replay the attacker model stored in the replay is returned instead of the local
	/// player, so m_replay must be set in that state.
	/// </summary>
	public PlayerModel GetCurrentPlayerModel()
	{
		if( m_currentPlayState == GamePlayState.Replay )
		{
			return m_replay.data.attackerModel;
		}
		
		return pm;
	}

    #region HUD Functions

    //set the data for MC and target only - the slider and amount will automagically scoot toward target
    private void updateHudResourceValues(PlayerModel playerModel)
    {
        // Each resource shown is capped at its maximum: gold 12000 with a maximum of 10000 shows
        // 10000, while the label still shows the maximum.
        HudWinController hud = WinMgr.GetInstance().hudWin;

        int gold = playerModel.GetTotalStat(TagEnum.GOLD);
        int maxGold = playerModel.GetTotalMaxStat(TagEnum.GOLD);

        int goldPrimed = Mathf.Min(gold, maxGold);

        int food = playerModel.GetTotalStat(TagEnum.FOOD);
        int maxFood = playerModel.GetTotalMaxStat(TagEnum.FOOD);

        int foodPrimed = Mathf.Min(food, maxFood);

        int oil = playerModel.GetTotalStat(TagEnum.OIL);
        int maxOil = playerModel.GetTotalMaxStat(TagEnum.OIL);

        int oilPrimed = Mathf.Min(oil, maxOil);

        hud.SetTargetGold(goldPrimed);
        hud.SetMaxGold(maxGold);
        hud.maxGoldAmount.text = miscMessagesMgr.GetWithLoc("hud_max") + " " + NumericFormatter.ToDelimitedString(maxGold);

        hud.SetTargetFood(foodPrimed);
        hud.SetMaxFood(maxFood);
        hud.maxFoodAmount.text = miscMessagesMgr.GetWithLoc("hud_max") + " " + NumericFormatter.ToDelimitedString(maxFood);

        hud.SetTargetOil(oilPrimed);
        hud.SetMaxOil(maxOil);
        hud.maxOilAmount.text = miscMessagesMgr.GetWithLoc("hud_max") + " " + NumericFormatter.ToDelimitedString(maxOil);

        // The training and resource purchase windows get the same capped values, but only while
        // they are open.
        if (WinMgr.GetInstance().IsTrainNavWinActive())
        {
            TrainNavWinController win = WinMgr.GetInstance().trainNavWin;
            win.SetTargetFood(foodPrimed);
            win.SetMaxFood(maxFood);

            win.SetTargetOil(oilPrimed);
            win.SetMaxOil(maxOil);

            win.SetTargetGold(goldPrimed);
            win.SetMaxGold(maxGold);

            win.UpdateResources();
        }

        if (GlobalVars.ResourcePurchaseActive && WinMgr.GetInstance().IsResourcePurchaseWinActive())
        {
            WinMgr.GetInstance().resourcePurchaseWin.UpdateUI();
        }
    }

    /// <summary>
    /// Rebuilds every HUD label from the given player model. A null player model, window manager or
    /// HUD window logs a severe message and returns without changing anything.
    /// </summary>
    public
    void updateHud(PlayerModel playerModel)
    {
        if (playerModel == null)
        {
            DBG.Log( "[HUD ERROR] playerModel is null in updateHud", DBG.LogSeverity.SEVERE );
            return;
        }

        WinMgr winmgr = WinMgr.GetInstance();
        if( winmgr == null )
        {
            DBG.Log( "[HUD ERROR] WinMgr is null in updateHud", DBG.LogSeverity.SEVERE );
            return;
        }

        string citizenIcon = string.Empty;
        if( ! winmgr.ShowAddButtons )
        {
            citizenIcon = "";
        }

        HudWinController hud = winmgr.hudWin;
        if( hud == null )
        {
            DBG.Log( "[HUD ERROR] HudWin is null in updateHud", DBG.LogSeverity.SEVERE );
            return;
        }

        Util.ClearStringBuilder(ref stringBuilder);

        // Ship builds show the alliance crest and name; other builds add the numeric player id in
        // brackets after the name.
        if (Util.IsShipBuild())
        {
            stringBuilder.AppendFormat("{0}{1}", playerModel.GetAllianceCrestIcon(), Util.TotallyUnEscape(playerModel.id.name));
        }
        else
        {
            stringBuilder.AppendFormat("{2}{0}({1})", Util.TotallyUnEscape(playerModel.id.name), playerModel.id.id, playerModel.GetAllianceCrestIcon());
        }
        
        hud.usernameLabel.text = stringBuilder.ToString();
        Util.ClearStringBuilder(ref stringBuilder);
        string currentAge = Age.GetAgeName( playerModel.GetAge());
        string currentNation = NationConfig.Get(playerModel.GetNation()).GetDisplayName();

        // The nation name and " - " come before the age only for a nation other than DEFAULT.
        if( playerModel.GetNation() != TagEnum.DEFAULT )
        {
            stringBuilder.Append(currentNation);
            stringBuilder.Append(" - ");
        }

        stringBuilder.Append(currentAge);
        hud.nationLabel.text = stringBuilder.ToString();

        int gemcount = playerModel.GetTotalStat(TagEnum.GEMS);
		// Trophies come from the status model's rating cast to int, and the trophy_count quest
		// stat is written only when it differs.
		int trophycount = (int)psm.rating;

        int lastTrophyCount = GetInstance().pm.GetLifetimeQuestStat(TagEnum.trophy_count);

        if (trophycount != lastTrophyCount)
        {
            QuestMgr.SetLifetimeStat(TagEnum.trophy_count, trophycount);
        }

		int quest_trophy_gain = GetInstance().pm.GetLifetimeQuestStat(TagEnum.tq_trophy_gain);

		// tq_trophy_gain is raised up to the current trophy count but never lowered: a stat of
		// 1150 with 1200 trophies adds 50, while a drop to 1100 adds nothing.
		int trophy_delta = trophycount - quest_trophy_gain;

		if(trophy_delta > 0)
		{
			QuestMgr.AddLifetimeStat(TagEnum.tq_trophy_gain, trophy_delta);
		}
        
        int xp = playerModel.GetXPTowardsNextLevel();

        Util.ClearStringBuilder(ref stringBuilder);
        if( Util.HasActiveVilla() )
        {
            stringBuilder.Append( UIMarkup.bonusColor );
        }
        stringBuilder.Append( citizenManager.GetNumCitizensAvailable() );
        stringBuilder.Append( "/" );
        stringBuilder.Append( citizenManager.GetNumHousedCitizens() );
        stringBuilder.Append( citizenIcon );
        hud.buildersAmount.text = stringBuilder.ToString();
        hud.xpAmount.text = xp.ToString();
        // The progress bar is the fraction of XP earned toward the next level, computed in float.
        hud.xpProgressBar.value = (float) xp / playerModel.GetXPForNextLevel();
        hud.levelAmount.text = playerModel.GetLevel().ToString();
        
        Util.ClearStringBuilder(ref stringBuilder);

        // The gem label shows the player's gems minus gemModifier.
        stringBuilder.Append( NumericFormatter.ToDelimitedString(gemcount - gemModifier ));
        stringBuilder.Append( citizenIcon );
        hud.curGemAmount.text = stringBuilder.ToString();

        Util.ClearStringBuilder(ref stringBuilder);
        stringBuilder.Append( NumericFormatter.ToDelimitedString(trophycount ));
        stringBuilder.Append( "[trophy]" );
        hud.curTrophiesAmount.text = stringBuilder.ToString();

        string spriteName = string.Empty;

        if (LeagueMgr.instance.IsInLeague())
        {
            Util.ClearStringBuilder(ref stringBuilder);
            int id = GetInstance().pm.GetLeague().id;
            int division = GetInstance().pm.GetLeague().division;

            // The league sprite name is built as "League_" + id + "_" + division, so league 3
            // division 2 gives "League_3_2"; players outside a league get "League_Empty".
            stringBuilder.Append("League_");
            stringBuilder.Append(id.ToString());
            stringBuilder.Append("_");
            stringBuilder.Append(division.ToString());

            spriteName = stringBuilder.ToString();
        }
        else
        {
            spriteName = "League_Empty";
        }


        // The sprite is set only when the name changes, so repeated updates don't reload it;
        // ResetLeagueSprite clears the cached name to force a reload.
        if (m_lastLeagueSpriteName != spriteName)
        {
            m_lastLeagueSpriteName = spriteName;

            hud.leagueSprite.SetUISpriteNameUsingXmlId( spriteName );
            WinMgr.MakePixelPerfectTimesPercent(hud.leagueSprite, 1f);
        }

        updateHudResourceValues(playerModel);

        // A hidden shield is shown as end time 0; otherwise the status model's shield end time is
        // used.
        if (!player.GetPlayerStatusModel().shieldHidden)
        {
            hud.SetShieldEndTime(player.GetPlayerStatusModel().shieldEndTime);
        }
        else
        {
            hud.SetShieldEndTime(0);
        }

        Util.ClearStringBuilder(ref stringBuilder);
    }

    public void ResetLeagueSprite()
    {
        m_lastLeagueSpriteName = string.Empty;
    }

    /// <summary>
    /// Sets the static m_needsMeshRebuild flag, which is shared by every Main instance; the bounds
    /// passed in are not stored.
    /// </summary>
    public static void UpdatePathingGraphs(UnityEngine.Bounds bounds)
    {
        m_needsMeshRebuild = true;
    }

    /// <summary>
    /// Update pathing info with the bounds for the main HuT area.
    /// </summary>
    private static void UpdatePathingGraphs()
    {
        // The bounds are a cube of the pathfinding grid size (60 units) centred on the origin.
        UpdatePathingGraphs(new Bounds(Vector3.zero, Vector3.one * PATHFINDING_GRID_SIZE));
    }

    #endregion

    /// <summary>
    /// Adds each entity in the collection to the simulation one at a time, in the collection's
    /// enumeration order.
    /// </summary>
    public void AddToSimulation(ICollection<EntityController> ecs)
    {
        foreach(var ec in ecs)
        {
            AddToSimulation(ec);
        }
    }
}
