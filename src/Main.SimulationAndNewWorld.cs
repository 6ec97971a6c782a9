/*
 * Moves entities into and out of the running simulation and rebuilds the world when a new map is
 * loaded. AddToSimulation filters each entity and puts it on two queues. The queue processors
 * later register entities, build them into m_world and run their post-add hooks as a separate
 * pass. InitializeNewWorld resets player models and leftover queues, enqueues the world objects
 * and starts a replay record for live attacks, then hands off to a time-sliced coroutine. That
 * coroutine's completion callback, InitializeNewWorldComplete, wakes entities, drains the post-add
 * queue, rebuilds pathing, picks the UI and fades out the loading screens. GlobalVars flags such
 * as isWorldFinishedPopulating and isInWorldInitialization carry the load phase between these
 * steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using com.adjust.sdk;

public partial class Main : MonoBehaviour
{
    #region Public Methods //////////////////////////////////////////////////
    /// <summary>
    /// Spreads a large batch over several frames. OnComplete fires once every entity has been
    /// queued, not once the queues have been processed.
    /// </summary>
    public void AddToSimulation(List<EntityController> ecs, Action OnComplete)
    {
        StartCoroutine(_AddToSimulation(ecs, OnComplete));
    }

    /// <summary>
    /// Sends each entity through the single-entity AddToSimulation and yields one frame after every
    /// 50th. For example, 120 entities yield after entries 50 and 100, and OnComplete runs in the
    /// step that handles the last 20. An empty list calls OnComplete without yielding first.
    /// </summary>
    IEnumerator _AddToSimulation(List<EntityController> ecs, Action OnComplete)
    {
        int count = 0;

        foreach (EntityController ec in ecs)
        {
            count++;
            AddToSimulation(ec);

            if (count % 50 == 0)
            {
                yield return 0;
            }
        }

        OnComplete();

        yield return 0;
    }

    /// <summary>
    /// Accepts or rejects one entity. An accepted entity is only queued here; it is not built into
    /// m_world until the add queue is processed.
    /// </summary>
    public void AddToSimulation(EntityController go)
    {
        using (new ScopeProfiler("Main.AddToSimulation"))
        {
            if (!GetInstance().IsAtPeacefulHome() &&
                 battleMgr.IsWorldWar() && go.IsNonCritical())
            {
                // During a WW attack, we cut out all non-critical buildings to save memory
                GameObjectFactory.DismissObject(go, true);
                return;
            }

            // Away from the peaceful home, an entity with an invalid position survives only if it
            // is the town hall or GlobalVars.DisableIsobodyVerification is set.
            bool hasValidPosition = go.IsPositionValid();
            bool isTownHall = (go.entityId == TagEnum.town_hall);

            if (GetInstance().IsAtPeacefulHome() ||
                hasValidPosition ||
                isTownHall ||
                GlobalVars.DisableIsobodyVerification)
            {
                // This check is tag-based, while isTownHall above compares entityId. A town hall
                // with an invalid position gets a fresh placement before it is queued.
                bool isNewTownhall = !hasValidPosition &&
                                     go.HasTag(TagEnum.town_hall);

                if (isNewTownhall)
                {
                    // Newly initialized town halls need a new placement
                    go.ResetPosition();
                }

                // A forest template without a valid position is deleted and dismissed instead of
                // queued.
                if (go.entityId == TagEnum.forest_template && !hasValidPosition)
                {
                    DeleteGameObject(go);
                    GameObjectFactory.DismissObject(go, true);
                }
                else
                {
                    // The same entity goes onto both queues. Its post-add hook runs only after the
                    // main add pass, either in ProcessAddToSimulationQueueNow or in
                    // InitializeNewWorldComplete.
                    m_entitiesToAddQueue.Enqueue(go);
                    m_entitiesToPostAddQueue.Enqueue(go);

                    // Immediately update pathing
                    if (!GlobalVars.isWorldFinishedPopulating &&
                         Tag.HasTag(go, TagEnum.path_blocker))
                    {
                        UpdatePathingGraphs(go.isobody.GetBounds());
                    }
                }
            }
            else
            {
                // Hacking has occurred, just delete
                GameObjectFactory.DismissObject(go, true);
            }
        }
    }

    /// <summary>
    /// Drains both queues synchronously. Every pending add finishes before any post-add hook runs,
    /// which keeps the same order as the coroutine path.
    /// </summary>
    public void ProcessAddToSimulationQueueNow()
    {
        while (m_entitiesToAddQueue.Count > 0)
        {
            ProcessElementFromEntityQueue();
        }

        while (m_entitiesToPostAddQueue.Count > 0)
        {
            ProcessElementFromPostEntityQueue();
        }
    }

    /// <summary>
    /// Scans only entities still waiting in the add queue. Entities that were already processed, or
    /// that sit only in the post-add queue, are not found.
    /// </summary>
    public bool IsInAddToSimulationQueue(TagEnum tag)
    {
        foreach (EntityController ec in m_entitiesToAddQueue)
        {
            if (ec.HasTag(tag))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Registers, builds and activates one queued entity. A skipped entity is dequeued but not
    /// dismissed. It also stays on m_entitiesToPostAddQueue, so its OnPostAddedToSimulation still
    /// runs later.
    /// </summary>
    void ProcessElementFromEntityQueue()
    {
        EntityController ec = m_entitiesToAddQueue.Dequeue();

        // In attack, defense, friendly battle, replay or visiting states, merchants are dropped
        // unless visiting, and both kinds of supply drop are always dropped.
        if (m_currentPlayState == GamePlayState.Attack_Multi_Player ||
            m_currentPlayState == GamePlayState.Attack_Single_Player ||
            m_currentPlayState == GamePlayState.Home_Defense ||
            IsInFriendlyBattle() ||
            IsInReplay() ||
            IsVisiting())
        {
            if (!IsVisiting() && Tag.HasTag(ec, TagEnum.merchant))
            {
                return; // skip it
            }
            if (Tag.HasTag(ec, TagEnum.supplydrop) ||
                Tag.HasTag(ec, TagEnum.emissary_supplydrop))
            {
                return; // skip it
            }
        }
        // Indexer assignment means a duplicate uniqueId replaces the earlier entry instead of
        // throwing.
        m_entitiesByUniqueId[ec.uniqueId] = ec;

        // The map-expansion check reads the home player at the peaceful home and the defender
        // everywhere else. It never runs in single-player attacks.
        if (GlobalVars.DoMapExpansion && m_currentPlayState != GamePlayState.Attack_Single_Player)
        {
            PlayerModel pm = null;
            if (GetInstance().IsAtPeacefulHome())
            {
                pm = GetInstance().pm;
            }
            else
            {
                pm = GetInstance().battleMgr.GetDefenderModel();
            }
            // With STAT_MAP_EXPANSION below 1, alliance gates and emissary spawn points are forced
            // to (0, 28, 0). Only at home is that position written back through UpdateEntity.
            if (pm != null && pm.GetTotalStat(TagEnum.STAT_MAP_EXPANSION) < 1)
            {
                // Map Expansion move entity
                Vector3 gateVect = new Vector3(0f, 28f, 0f);
                if (Tag.HasTag(ec, TagEnum.alliance_gate) ||
                    Tag.HasTag(ec, TagEnum.emissary_spawn_point))
                {
                    ec.ForcePosition(gateVect);
                    ec.SyncLayouts();
                    if (GetInstance().IsAtPeacefulHome())
                    {
                        GetInstance().UpdateEntity(ec, null);
                    }
                }
            }
        }

        // The entity enters the list and is fully built into m_world before it is activated and
        // before OnAddedToSimulation runs.
        m_entitiesInSimulation.Add(ec);
        m_world.StartObjectBuilding(ec);
        m_world.CompleteObjectBuilding(ec);
        ec.gameObject.SetActive(true);

        // Hack to fix citizen bug
        if (ec != null && ec.IsCitizenHome() && ec.IsConstructed() && ec.NumCitizens() == 0)
        {
            citizenManager.AddCitizens(ec.GetNewCitizens());
        }
        ec.OnAddedToSimulation();

        // Replay counts for attack-mode init here, but Home_Defense and visiting do not, unlike
        // the skip rules above.
        if (m_currentPlayState == GamePlayState.Attack_Multi_Player ||
            m_currentPlayState == GamePlayState.Attack_Single_Player ||
            m_currentPlayState == GamePlayState.Replay ||
            m_currentPlayState == GamePlayState.Attack_Friendly_Battle)
        {
            ec.OnAttackModeInit();
        }
    }

    /// <summary>
    /// Queue.Dequeue throws on an empty queue, so every caller checks Count first.
    /// </summary>
    void ProcessElementFromPostEntityQueue()
    {
        EntityController ec = m_entitiesToPostAddQueue.Dequeue();
        ec.OnPostAddedToSimulation();
    }

    /// <summary>
    /// Passing timeslice as false processes the whole add queue in one frame once the bundle wait
    /// and the pre-add frame are over.
    /// </summary>
    public void ProcessAddToSimulationQueue(Action OnComplete, bool timeslice = true)
    {
        StartCoroutine(_ProcessAddToSimulationQueue(OnComplete, timeslice));
    }

    /// <summary>
    /// Processes only the add queue. The post-add queue is left for the caller to drain, as
    /// InitializeNewWorldComplete does.
    /// </summary>
    public IEnumerator _ProcessAddToSimulationQueue(Action OnComplete, bool timeslice)
    {
        while (ShouldPauseForBundleDownload())
        {
            yield return null;
        }

        // first process all the preadds
        foreach (EntityController ec in m_entitiesToAddQueue)
        {
            ec.OnPreAddedToSimulation();
        }
        yield return null;

        using (new PrintProfileNamedScope("ProcessEntityQueue"))
        {
            while (m_entitiesToAddQueue.Count > 0)
            {
                ProcessElementFromEntityQueue();

                // GlobalVars.initCounter is global and keeps counting across calls. With InitSpeed
                // 10, a yield follows each entity whose pre-increment count is 0, 10, 20 and so
                // on. InitSpeed must be nonzero, or the modulo throws DivideByZeroException.
                if (timeslice && GlobalVars.initCounter++ % GlobalVars.InitSpeed == 0)
                {
                    yield return null;
                }
            }
        }

        // Because the loop rechecks Count, entities enqueued during processing are also handled
        // before OnComplete.
        OnComplete();
        yield return null;
    }

    /// <summary>
    /// Detaches the entity from troop targeting, the building grid and its unit tile, then runs its
    /// hook. Actual destruction is deferred through m_entitiesToRemove.
    /// </summary>
    public void RemoveFromSimulation(EntityController go)
    {
        TroopSpreader.FreeTarget(go);

        // Only entities with a valid isobody position were placed in the building grid, so only
        // they are removed from it.
        if (go.isobody.IsPositionValid())
        {
            m_world.RemoveObjectBuilding(go);
        }

        // Moving entities are also indexed by world tile. Their current game position is converted
        // to tile x and y to find the right cell.
        if (go.Moves())
        {
            Vector3 position = go.isobody.position;
            int wtileX = m_world.GamePosToWorldPosX(position);
            int wtileY = m_world.GamePosToWorldPosY(position);
            m_world.RemoveUnit(wtileX, wtileY, go);
        }

        go.OnRemovedFromSimulation();
        m_entitiesToRemove.Add(go);

        // While a world is loading, HUD refreshes are skipped.
        if (GlobalVars.isWorldFinishedPopulating)
        {
            updateHud(GetInstance().pm);
        }
    }

    /// <summary>
    /// Citizens skip the grid, the tile index and the removal list; only their hook runs and the
    /// HUD refreshes.
    /// </summary>
    public void RemoveCitizenFromSimulation(EntityController go)
    {
        go.OnRemovedFromSimulation();
        updateHud(GetInstance().pm);
    }
    #endregion

    #region Getters/Setters /////////////////////////////////////////////////
    public static Main GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// SaveEverything only raises this flag, so the actual save happens wherever m_dirty is read.
    /// </summary>
    private bool dirty
    {
        get { return m_dirty; }
        set { m_dirty = value; }
    }
    #endregion

    #region Private Methods /////////////////////////////////////////////////
    /// <summary>
    /// Each handler is optional and null-checked. Both camera handlers receive this frame's
    /// Time.deltaTime.
    /// </summary>
    void LateUpdate()
    {
        if (m_cameraInputHandler != null)
        {
            m_cameraInputHandler.LateUpdate(Time.deltaTime);
        }
        if (m_wwCameraInputHandler != null)
        {
            m_wwCameraInputHandler.LateUpdate(Time.deltaTime);
        }
        if (m_inputArbitrator != null)
        {
            // Process keyboard input
            m_inputArbitrator.ExecuteKeyboardCommand();
        }
    }

    /// <summary>
    /// Replay, home defense and visiting are not counted here. InitializeNewWorld checks IsInReplay
    /// separately.
    /// </summary>
    public bool IsInAttackState()
    {
        return m_currentPlayState == GamePlayState.Attack_Multi_Player ||
               m_currentPlayState == GamePlayState.Attack_Single_Player ||
               m_currentPlayState == GamePlayState.Attack_Friendly_Battle;
    }

    /// <summary>
    /// Prepares player models and the scene for worldObjects, then processes them asynchronously.
    /// OnComplete is invoked from InitializeNewWorldComplete, not here.
    /// </summary>
    public void InitializeNewWorld(PlayerModel worldPM,
                                    ICollection<EntityController> worldObjects,
                                    Action OnComplete)
    {
        using (new ScopeProfiler("InitNewWorld"))
        {
            // On this early return nothing is reset or queued, and OnComplete is never called.
            if (GlobalVars.isInRequiresAppUpdate ||
                (GlobalVars.isUnderAttack && !GetInstance().forceLogin))
            {
                return;
            }
            // Cleared again at the end of InitializeNewWorldComplete.
            GlobalVars.isInWorldInitialization = true;

            if (IsInAttackState() || IsInReplay())
            {
                if (!IsInReplay()) //don't want force reload of nonpersistent bonuses from stat manager if we are in a replay
                {
                    battleMgr.GetAttackerModel().sm.ReloadMuseumNonPersistentBonuses(battleMgr.IsWorldWar());
                }
                // The defender's nonpersistent stats and alliance are rebuilt before any entities
                // are added, so entity hooks see the reloaded bonuses.
                PlayerModel defenderPM = battleMgr.GetDefenderModel();
                defenderPM.ResetNonPersistentStats();
                defenderPM.ClearAllianceLevel();
                defenderPM.LoadNonPersistentNationBonuses();
                defenderPM.Alliance = new Clan2();

                // In a live world war, the alliance level comes from worldWarMgr's GetBadAlliance.
                // Otherwise it comes from the defender model itself.
                if (battleMgr.IsWorldWar() && !IsInReplay() && !IsInFriendlyBattle())
                {
                    defenderPM.Alliance.level = GetInstance().worldWarMgr.GetBadAlliance().info.level;
                }
                else
                {
                    defenderPM.Alliance.level = defenderPM.GetAllianceLevel();
                }
                defenderPM.SyncAlliancePerks();
                // A replay reloads bonuses from the defender's own snapshot data. A live battle
                // reads the optional "university" and "museum" entries from the server data; null
                // data or a missing key skips that load.
                if (IsInReplay())
                {
                    defenderPM.sm.LoadNonPersistentMasteryBonuses();
                    defenderPM.sm.LoadNonPersistentMuseumBonuses(battleMgr.IsWorldWar());
                }
                else
                {
                    Dictionary<string, object> serverInitData = m_currentBattleConfig.serverModelData;

                    if (serverInitData != null)
                    {
                        if (serverInitData.ContainsKey("university"))
                        {
                            defenderPM.sm.LoadUniversityData(serverInitData, true);
                        }

                        if (serverInitData.ContainsKey("museum"))
                        {
                            // The museum entry is stored as a JSON string. The string cast throws
                            // InvalidCastException if the value has another type.
                            Dictionary<string, object> museumJson = Util.JsonDeserialize<object>((string)serverInitData["museum"]) as Dictionary<string, object>;
                            defenderPM.sm.LoadMuseumData(museumJson);
                            defenderPM.sm.LoadNonPersistentMuseumBonuses(battleMgr.IsWorldWar());
                        }
                    }
                }
            }
            else
            {
                // Visiting centers the camera on the first town hall, or on the origin if there is
                // none, and resets the zoom. At home the player's stats are reset instead. Both
                // paths then load nonpersistent bonuses on pm.
                if (IsVisiting())
                {
                    ReadOnlyCollection<EntityController> townHalls = GetInstance().tagQuery.Get(TagEnum.town_hall);
                    if (townHalls.Count > 0)
                    {
                        Util.LookAt(townHalls[0]);
                    }
                    else
                    {
                        Camera.main.transform.position = Vector3.zero;
                    }
                    CameraHelper.OrthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;
                }
                else
                {
                    pm.ResetNonPersistentStats();
                    pm.ClearAllianceLevel();
                }
                pm.LoadNonPersistentBonuses();
            }

            // In time-warp mode the clock offset comes from the world's player model.
            if (GlobalVars.timeWarpMode)
            {
                timeOffset = worldPM.GetTimeWarpTime();
            }

            noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Hide();

            // Entities still queued from an earlier load are dismissed, and both queues are
            // emptied. Entries in the post-add queue are cleared without dismissal.
            if (m_entitiesToAddQueue.Count > 0)
            {
                int removeCount = m_entitiesToAddQueue.Count;
                for (int i = 0; i < removeCount; i++)
                {
                    EntityController ec = m_entitiesToAddQueue.Dequeue();
                    GameObjectFactory.DismissObject(ec, true);
                }
                m_entitiesToAddQueue.Clear();
                m_entitiesToPostAddQueue.Clear();
            }

            if (!GlobalVars.isDoingCombatTest)
            {
                FlushPersistenceQueues();
            }

            // Restores normal speed in case an earlier state changed Time.timeScale.
            Time.timeScale = 1;

            GetInstance().citizenManager.Reset();

            //used to set the camera position to the city hall on rails if the camera is not provided by a rails step
            if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.CurrentStep() != null &&
                !RailsMgr.Instance.CurrentStep().HasTags(TagEnum.camera_position))
            {
                // Unlike the visiting branch, the zoom is reset only when a town hall is found.
                ReadOnlyCollection<EntityController> townHalls = GetInstance().tagQuery.Get(TagEnum.town_hall);
                if (townHalls.Count > 0)
                {
                    Util.LookAt(townHalls[0]);
                    CameraHelper.OrthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;
                }
                else
                {
                    Camera.main.transform.position = Vector3.zero;
                }
            }
            // Cleared before queuing, so path blockers update pathing as they are added and
            // RemoveFromSimulation skips HUD refreshes during the load.
            GlobalVars.isWorldFinishedPopulating = false;
            AddToSimulation(worldObjects);

            if (tk2DSpriteAnimMgr != null)
            {
                tk2DSpriteAnimMgr.InvalidateCache();
            }

            // AddReplayCommand stamps commands with this counter, so resetting it here makes the
            // new replay's timeline start at zero.
            m_fixedUpdateCount = 0;

            if (IsInAttackState())
            {
                // Only live attacks create a replay. It records the initial objects, attacker and
                // defender snapshots with their mastery and museum data, the random seed, the
                // creation time and a unique id.
                m_replay = new Replay();
                m_replay.attacker = player.GetPlayerStatusModel().playerId;
                m_replay.defender = m_currentBattleConfig.playerId;
                m_replay.data.SetInitialWorldObjects(worldObjects);
                m_replay.data.SetAttackerModelSnapshot(GetInstance().pm.GetReplaySaveData());
                m_replay.data.SetDefenderModelSnapshot(worldPM.GetSaveData(true, battleMgr.IsWorldWar()));
                m_replay.data.SetAttackerMasteryData(GetInstance().pm.GetMasteryData());
                m_replay.data.SetAttackerMuseumData(GetInstance().pm.GetMuseumData());
                m_replay.data.SetDefenderMasteryData(battleMgr.GetDefenderModel().GetMasteryData());
                m_replay.data.SetDefenderMuseumData(battleMgr.GetDefenderModel().GetMuseumData());
                m_replay.data.SetStartingRandomSeed(m_currentBattleConfig.startingRandomSeed);
                m_replay.timeCreated = getTime();
                m_replay.CreateUniqueId();
            }
            else if (IsInReplay())
            {
                // this is the version of time for a server replay
                GetInstance().CreateTimeSinceReplayAndBattleStartTime(m_currentBattleConfig.replay.data.GetOriginalBattleStartTime());
            }

            // Time-sliced processing of the queue. Its completion runs InitializeNewWorldComplete
            // with the same worldPM and OnComplete.
            ProcessAddToSimulationQueue(() => InitializeNewWorldComplete(worldPM, OnComplete), true);
        }
    }

    /// <summary>
    /// Finishes a load after the add queue has been processed. It clears loading flags, wakes every
    /// entity, runs post-add hooks, rebuilds pathing, prepares UI and loading-screen transitions,
    /// then calls OnComplete.
    /// </summary>
    void InitializeNewWorldComplete(PlayerModel worldPM, Action OnComplete)
    {
        using (PrintProfileScope ps = new PrintProfileScope("InitNewWorldComplete"))
        {
            WinMgr.GetInstance().StartLoadingBarStep("initNewWorld", LOADING_ESTIMATE_NEW_WORLD);

            GlobalVars.inStartPlayerAttack = false;
            // From here on, AddToSimulation no longer updates pathing per path blocker, and
            // RemoveFromSimulation refreshes the HUD again.
            GlobalVars.isWorldFinishedPopulating = true;
            GlobalVars.inFindingNextMatch = false;
            GlobalVars.isLoadingPlayer = false;
            GlobalVars.isInSoftReset = false;
            // The extra map data controller is created only at the peaceful home and only once.
            if (GetInstance().IsAtPeacefulHome() && GetExtraMapDataController() == null)
            {
                Debug.Log("Init map data controller");
                InitExtraMapDataController();
            }

            //turn back traps on
            if (!IsInFriendlyBattle())
            {
                Util.ApplyTrapBlessing();
            }

            if (IsAtPeacefulHome())
            {
                TroopMgr.CleanupWorldWarOffensiveCoalitionArmySpells(GetInstance().pm);

                WinMgr.GetInstance().hudWin.CheckEnableAdvisor();
            }

            // Away from home, the embassy is synced with coalition levels. In a world war these
            // come from the replay snapshot or the live world-war dot; a missing dot passes null.
            // When visiting they come from the defender's active coalitions.
            if (!IsAtPeacefulHome())
            {
                if (battleMgr.IsWorldWar() && !IsInFriendlyBattle() && !IsInFriendlyChallengeReplay())
                {
                    PlayerModel defenderModel = battleMgr.GetDefenderModel();
                    Dictionary<TagEnum, int> coalitionTypeAndLevels = null;
                    // Build the dictionary based on snapshot data
                    if (GetInstance().IsInReplay())
                    {
                        coalitionTypeAndLevels = defenderModel.cm.GetDefensiveCoalitionTypeAndLevels();
                    }
                    else    // Build the dictionary based on the current state of the defender
                    {
                        WorldWarDotData dwd = worldWarMgr.GetDot(defenderModel.id.id);
                        if (dwd != null)
                        {
                            coalitionTypeAndLevels = dwd.GetDefensiveCoalitionsAndLevels();
                        }
                    }

                    Util.SyncEmbassy(defenderModel, coalitionTypeAndLevels);

                    Util.AddProcessAttackerCoalitionWarBattleStats();
                    Util.AddProcessDefenderCoalitionWarBattleStats();
                }
                else if (IsVisiting())
                {
                    PlayerModel defenderModel = battleMgr.GetDefenderModel();
                    Dictionary<TagEnum, int> coalitionTypeAndLevels = battleMgr.GetDefenderModel().sm.GetActiveCoalitionsAndLevels();
                    Util.SyncEmbassy(defenderModel, coalitionTypeAndLevels);
                }
            }

            // All wakeups finish before the second loop applies library-dependent stats to any
            // entity.
            foreach (EntityController ec in m_entitiesInSimulation)
            {
                ec.OnNewWorldWakeup();
            }

            //update stat downloads after wake up so that every object that has called UpdateStatDownloads has been called and anything that was downloaded has been downloaded
            foreach (EntityController ec in m_entitiesInSimulation)
            {
                ec.ApplyLibraryDependentStats();
            }

            // Runs every post-add hook left by AddToSimulation, after wakeup and stats have
            // finished.
            while (m_entitiesToPostAddQueue.Count > 0)
            {
                ProcessElementFromPostEntityQueue();
            }
            GlobalVars.returningFromBattle = false;
            // Restores the fixed timestep to FIXED_UPDATE_TIME.
            Time.fixedDeltaTime = FIXED_UPDATE_TIME;

            // One full pathing rebuild once every entity has been placed.
            UpdatePathingGraphs();

            IOUtil.WriteIntValueToLocalProfile("age", GetInstance().pm.GetAge());

            // Battle consumption history is processed only when the loaded world is the player's
            // own. The bypass flag suppresses it exactly once and then resets.
            if (GetInstance().pm == worldPM)
            {
                if (m_byPassBattleConsumptionHistory)
                {
                    m_byPassBattleConsumptionHistory = false;
                }
                else
                {
                    worldPM.ProcessBattleConsumptionHistory();
                }
            }

            AddNewFeatureObjectsCheck();

            // The Adjust event fires on every completion while newPlayer is set. The flag is
            // cleared only when logged in, together with inserting player blobs and saving the
            // world.
            if (newPlayer)
            {
                string eventName = "YOUR_ADJUST_EVENT_TOKEN";
                Adjust.trackEvent(new AdjustEvent(eventName));
            }

            if (newPlayer && IsLoggedIn())
            {
                newPlayer = false;
                m_server.InsertPlayerBlobs(player.id, () =>
                {
                });

                SaveWorld();
            }

            // At home, building counts are checked for players older than age 1. A repair runs
            // only when repair is enabled and the counts do not match.
            if (GlobalVars.validate_building_counts &&
                GetInstance().IsAtPeacefulHome() &&
                GetInstance().pm.GetAge() > 1)
            {
                Dictionary<TagEnum, int> buildingCounts;
                bool matches = Util.ValidateBuildingCounts(out buildingCounts);
                if (GlobalVars.repair_building_counts && !matches)
                {
                    Util.RepairBuildingCounts(buildingCounts);
                }
            }

            if (GlobalVars.ValidatePersistentXP && GetInstance().IsAtPeacefulHome())
            {
                GetInstance().pm.ValidatePersistentXP();
            }

            // Picks the UI setup from the play state unless the world-war window is showing.
            // Friendly battles reuse the PVP attack UI.
            if (!WinMgr.GetInstance().IsInWorldWar())
            {
                if (GetInstance().IsInMultiplayerPlayerAttack())
                {
                    WinMgr.GetInstance().PrepareUIForPVPAttack();
                }
                else if (GetInstance().IsInFriendlyBattle())
                {
                    WinMgr.GetInstance().PrepareUIForPVPAttack();
                }
                else if (GetInstance().IsInSinglePlayerAttack())
                {
                    WinMgr.GetInstance().PrepareUIForCTWAttack();
                }
                else if (GetInstance().IsInReplay())
                {
                    WinMgr.GetInstance().PrepareUIForReplay(m_currentBattleConfig);
                }
                else if (GetInstance().IsVisiting())
                {
                    WinMgr.GetInstance().PrepareUIForVisiting();
                }
                else
                {
                    WinMgr.GetInstance().PrepareUIForDefaultPlay();
                }
            }

            // modify camera restrictions based on battle type
            if (GetInstance().IsInSinglePlayerAttack())
            {
                GlobalVars.CAMERA_MAX_PAN_X = GlobalVars.CTW_CAMERA_MAX_PAN_X;
                GlobalVars.CAMERA_MAX_PAN_Y = GlobalVars.CTW_CAMERA_MAX_PAN_Y;
            }
            else
            {
                GlobalVars.CAMERA_MAX_PAN_X = GlobalVars.BASE_CAMERA_MAX_PAN_X;
                GlobalVars.CAMERA_MAX_PAN_Y = GlobalVars.BASE_CAMERA_MAX_PAN_Y;
            }

            // Loading screens are closed only when assets are initialized and no bundle download
            // is pending. Live PVP, replays and friendly battles close at once, a world-war visit
            // waits one frame, and single-player attacks wait 1.5 seconds.
            if (initAssetsComplete && !ShouldPauseForBundleDownload())
            {
                if (GetInstance().IsInRealMultiplayerPlayerAttack() ||
                    GetInstance().IsInReplay() ||
                    GetInstance().IsInFriendlyBattle())
                {
                    WinMgr.GetInstance().SetLoadingWinActive(false);

                    if (!GetInstance().battleMgr.IsWorldWar())
                    {
                        WinMgr.GetInstance().loadinGlobeWin.EnterWorld(() =>
                        {
                        });
                    }
                }
                else if (GetInstance().IsVisiting() && GetInstance().battleMgr.IsWorldWar())
                {
                    // wait one more frame then fade out loadingWin
                    Util.WaitForNextFrame(() =>
                    {
                        WinMgr.GetInstance().SetLoadingWinActive(false);
                    });
                }
                else if (GetInstance().IsInSinglePlayerAttack())
                {
                    // wait 1.5 seconds then fade out loadingWin
                    float delay = 1.5f;
                    Util.WaitSeconds(delay, () =>
                    {
                        Util.DoEnterWorldZoomIn(() =>
                        {
                            // do nothing
                        });
                        WinMgr.GetInstance().SetLoadingWinActive(false);
                    });
                }
                else
                {
                    // After 0.1 seconds, the state of HiddenPanel chooses between a delayed
                    // zoom-in and the globe entry animation. Both paths end by trying the rating
                    // prompt and the alliance level-up window.
                    Util.WaitSeconds(0.1f, () =>
                    {
                        if (WinMgr.GetInstance().loadingWin.transform.Find("HiddenPanel").gameObject.activeInHierarchy)
                        {
                            float delay = 1.5f;
                            Util.WaitSeconds(delay, () =>
                            {
                                Util.DoEnterWorldZoomIn(() =>
                                {
                                    // do nothing
                                });
                                WinMgr.GetInstance().SetLoadingWinActive(false);
                                WinMgr.GetInstance().SetLoadingGlobeWinActive(false);
                                DisplayGameReviewRatingPrompt();
                                WinMgr.GetInstance().TryAllianceLevelUpWin();
                            });
                        }
                        else
                        {
                            // ProgPanel is hidden during the globe animation and re-enabled in its
                            // callback.
                            WinMgr.GetInstance().loadingWin.transform.Find("ProgPanel").gameObject.SetActive(false);

                            WinMgr.GetInstance().loadinGlobeWin.OnAppEnterAnimation(() =>
                            {
                                WinMgr.GetInstance().SetLoadingWinActive(false);

                                WinMgr.GetInstance().loadingWin.transform.Find("ProgPanel").gameObject.SetActive(true);

                                DisplayGameReviewRatingPrompt();
                                WinMgr.GetInstance().TryAllianceLevelUpWin();
                            });
                        }
                    });
                }
            }

            // Only in the Home state are pending payments processed, and a requested player sync
            // is sent once and cleared.
            if (m_currentPlayState == GamePlayState.Home)
            {
                m_purchaseMgr.ProcessPendingPayments();
                if (requestingPlayerSync)
                {
                    requestingPlayerSync = false;
                    player.Sync(userId, true);
                }
            }

            // OnComplete runs while isInWorldInitialization is still true, and before load-time
            // tracking ends.
            OnComplete();

            FinishTrackingLoadTime();

            if(GlobalVars.recover_broken_ftue)
                DetectAndRecoverBrokenFTUE();

            GlobalVars.isInWorldInitialization = false;
            WinMgr.GetInstance().FinishLoadingBarStep("initNewWorld");
                
            if (!m_willSeeWarFTUE && !WinMgr.GetInstance().IsRetrainArmyWinActive())
                pm.CheckConditionalSaleStatus();  // Don't fire off conditional sale until after a potential war FTUE completes (so that we don't cover it up with another window)

        }
    }

    /// <summary>
    /// Targets a home player whose first-time flow stat is 0, with no rail running and no houses.
    /// It restarts the "login_reset" rail and logs an error.
    /// </summary>
    private void DetectAndRecoverBrokenFTUE()
    {
        if (pm != null &&
            IsAtPeacefulHome() && 
            pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) == 0 &&
            RailsMgr.Instance.RailId == null &&
            tagQuery.Get(TagEnum.house).Count == 0)
        {
            RailsMgr.Instance.Go("login_reset", true);
            DBG.Log("Loaded a player with zero houses and no rails!", DBG.LogSeverity.ERROR);
        }
    }

    /// <summary>
    /// Each qualifying return consumes one return_from_multiplayer_victory. The first prompt also
    /// needs at least 2 lifetime multiplayer victories. For example, a first victory return spends
    /// the stat but shows nothing, and the second shows the prompt. Once the prompt has been
    /// recorded, later returns go to RerateApp.
    /// </summary>
    private void DisplayGameReviewRatingPrompt()
    {
        if (GlobalVars.ENABLE_GAME_REVIEW_RATING_PROMPT &&
            GetInstance().IsAtPeacefulHome() && 
            GetInstance().pm.GetTotalStat(TagEnum.return_from_multiplayer_victory) > 0 &&
            !WinMgr.GetInstance().IsWorldWarActive())
        {
            GetInstance().pm.SubtractNonPersistent(TagEnum.return_from_multiplayer_victory);

            if (GetInstance().pm.GetTotalStat(TagEnum.STAT_GAME_RATING_PROMPT) < 1)
            {
                if (GetInstance().pm.GetLifetimeQuestStat(TagEnum.multiplayer_victory) >= 2)
                {
                    // The prompt flag and the current major version are saved before the prompt is
                    // shown.
                    GetInstance().pm.SimAdd(TagEnum.STAT_GAME_RATING_PROMPT, 1);
                    GetInstance().pm.DebugSetResource(TagEnum.STAT_GAME_RATING_VERSION, GetInstance().buildVersion.VersionMajor);
                    GetInstance().SavePlayerModel();

                    GameReviewRatingMgr.instance.ShowGameReviewRatingPrompt();
                }
            }
            else
            {
                RerateApp();
            }
        }
    }

    /// <summary>
    /// Re-prompts at most once per major version. A stored version 3 with build major 4 shows the
    /// prompt and stores 4, so later calls on build 4 do nothing. Any STAT_GAME_RATING_DONT_SHOW
    /// value of 1 or more blocks it.
    /// </summary>
    public void RerateApp()
    {
        if (GlobalVars.ENABLE_GAME_REVIEW_RATING_RE_PROMPT &&
            GetInstance().pm.GetTotalStat(TagEnum.STAT_GAME_RATING_PROMPT) > 0)
        {
            int dontShow = GetInstance().pm.GetTotalStat(TagEnum.STAT_GAME_RATING_DONT_SHOW);
            if (dontShow < 1 &&
                GetInstance().pm.GetTotalStat(TagEnum.STAT_GAME_RATING_VERSION) < buildVersion.VersionMajor)
            {
                GetInstance().pm.DebugSetResource(TagEnum.STAT_GAME_RATING_VERSION, GetInstance().buildVersion.VersionMajor);
                GetInstance().SavePlayerModel();

                GameReviewRatingMgr.instance.ShowGameReviewRatingPrompt();
            }
        }
    }

    /// <summary>
    /// Starts a load timer. The sequence restarts at 1 when negative and otherwise increments,
    /// while a non-sequenced load sets -1. Calls with useSequence true, true, false, true give 1,
    /// 2, -1, 1.
    /// </summary>
    public void StartTrackingLoadTime(string eventType, bool isPvpBattle, bool useSequence)
    {
        currentLoadTimeStat = eventType;
        currentLoadTimeStart = GetUnwarpedTimeMilliseconds();
        trackingPvpLoadTime = isPvpBattle;
        
        if (useSequence)
        {
            currentLoadSequence = currentLoadSequence < 0 ? 1 : currentLoadSequence + 1;
        }
        else
        {
            currentLoadSequence = -1;
        }
    }

    /// <summary>
    /// Does nothing without a matching start, and only PVP loads are reported. Both fields are
    /// cleared, so a second call is a no-op.
    /// </summary>
    public void FinishTrackingLoadTime()
    {
        if (currentLoadTimeStat == null)
        {
            return;
        }

        int millis = (int)(GetUnwarpedTimeMilliseconds() - currentLoadTimeStart);

        if (trackingPvpLoadTime)
        {
            // Reports -1 when there is no battle manager or defender model.
            int defenderId = battleMgr != null && battleMgr.GetDefenderModel() != null ? battleMgr.GetDefenderModel().GetPlayerID().id : -1;
            Analytics.Platform.BattleLoadEvent(currentLoadTimeStat, millis.ToString(), defenderId.ToString(), currentLoadSequence);
        }

        currentLoadTimeStat = null;
        trackingPvpLoadTime = false;
    }
    #endregion

    #region Player State /////////////////////////////////////////////////////
    /// <summary>
    /// Resets the player status query before inserting blobs. The callback runs from the server's
    /// completion handler.
    /// </summary>
    void InsertNewPlayerState(System.Action callback)
    {
        PlayerStatusQuery.Reset(player.id);

        m_server.InsertPlayerBlobs(player.id, () =>
        {
            callback();
        });
    }
    #endregion

    #region Save/Load ////////////////////////////////////////////////////////
    public void SaveEverything()
    {
        dirty = true;
    }
    #endregion

    #region Timing ///////////////////////////////////////////////////////////
    /// <summary>
    /// Bounds are only collected here; DoDelayedGridUpdates applies them later.
    /// </summary>
    public void RequestDelayedNavGridUpdate(Bounds bounds)
    {
        m_delayedNavGridUpdates.Add(bounds);
    }

    /// <summary>
    /// Updates the graph for each stored bounds, duplicates included, then empties the list so
    /// nothing is applied twice.
    /// </summary>
    void DoDelayedGridUpdates()
    {
        foreach (Bounds bounds in m_delayedNavGridUpdates)
        {
            UpdatePathingGraphs(bounds);
        }

        m_delayedNavGridUpdates.Clear();
    }
    #endregion

    #region Replay ///////////////////////////////////////////////////////////
    /// <summary>
    /// Records only while a replay exists, which InitializeNewWorld sets up for live attacks. Each
    /// command is stamped with the current fixed-update count.
    /// </summary>
    public void AddReplayCommand(IReplayCommand cmd)
    {
        if (m_replay != null)
        {
            m_replay.data.AddCommand(cmd, m_fixedUpdateCount);
        }
    }
    #endregion

    /// <summary>
    /// The same refresh as RefreshAllDisplaysNow, minus UpdateDisplayState.
    /// </summary>
    public void RefreshAllDisplays()
    {
        foreach (EntityController entity in m_entitiesInSimulation)
        {
            // this gets called primarily when applying skins
            // need to invalidate the cached artsets and update the 
            // display so the skinned artset shows up
            entity.InvalidateCachedArtset();
            entity.RefreshGarrisonedDefenderArt();
            entity.UpdateDisplay();
        }
    }

    // this is very expensive in terms of performance.
    public void RefreshAllDisplaysNow()
    {
        foreach (EntityController entity in m_entitiesInSimulation)
        {
            // this gets called primarily when applying skins
            // need to invalidate the cached artsets and update the 
            // display so the skinned artset shows up
            entity.InvalidateCachedArtset();
            entity.RefreshGarrisonedDefenderArt();
            entity.UpdateDisplay();
            entity.UpdateDisplayState();
        }
    }

    /// <summary>
    /// Entities fixed-update only after the world has finished populating and while none of the
    /// hold-back conditions applies.
    /// </summary>
    bool ShouldFixedUpdateEntities()
    {
        bool ret = false;
        if (GlobalVars.isWorldFinishedPopulating)
        {
            bool isHeldBack =
                GlobalVars.isInBattleCompletion ||
                GlobalVars.inPersistenceError ||
                GlobalVars.isInRequiresAppUpdate ||
                GlobalVars.inMapEditorMode ||
                GlobalVars.isLoadingPlayer ||
                (GlobalVars.isUnderAttack && !GetInstance().forceLogin) ||
                GlobalVars.isResetting ||
                GetInstance().IsTimeCheating();

            ret = !isHeldBack;
        }

        return ret;
    }

    /// <summary>
    /// Needs both simulation init and finished world population.
    /// </summary>
    public bool IsSimulationRunning()
    {
        return initSimulationComplete && GlobalVars.isWorldFinishedPopulating;
    }

    /// <summary>
    /// Only sets the flag; the rewards are handled wherever it is read.
    /// </summary>
    public void SchedulePlayerLevelUpRewards()
    {
        m_scheduledPlayerLevelUpRewards = true;
    }

    /// <summary>
    /// Detected time cheating counts only while TimeCheatProtection is on.
    /// </summary>
    public bool IsTimeCheating()
    {
        return TimeCheatProtection && timeCheatingDetected;
    }

    #region Converting Troop Representation to Object Representation /////////
    public EntityController DeployTroopByModel(TroopModel troopModel,
                                                Vector3 position,
                                                PlayerModel pm)
    {
        return DeployTroopByModel(troopModel, position, pm, null);
    }

    /// <summary>
    /// Creates and sets up a troop from its model, positions it, links a master and queues it. The
    /// troop is not built into m_world until the add queue is processed.
    /// </summary>
    public EntityController DeployTroopByModel(TroopModel troopModel,
                                                Vector3 position,
                                                PlayerModel pm,
                                                EntityController master)
    {
        using (new ScopeProfiler("Main.DeployTroopByModel"))
        {
            EntityController troop = GameObjectFactory.CreateEntityByConfig(troopModel.troopType, pm);

            using (new ScopeProfiler("InitialSetup"))
            {
                troop.SetLevel(troopModel.level);
                troop.OverrideNation(troopModel.nation);
                troop.SetLevel(troopModel.level);
                troop.SetAttackMode(true);
                troop.ChangeDisplayState(TagEnum.idle);
                troop.GetTagComponent().AddTag(TagEnum.player_troop);
                troop.SetSummoningEntity(troopModel.summoningEntity);
                troop.SetIsMinionInReplayFlag(troopModel.isMinionInReplay);
            }

            // Air units and support helicopters start at the plane destination offset from the
            // target and are given the target location, while ground units are placed directly at
            // the target.
            if (troop.HasTag(TagEnum.air_unit)
                || troop.HasTag(TagEnum.support_heli))
            {
                using (new ScopeProfiler("AirUnitSetup"))
                {
                    //We need to get the offset, but the local positions don't matter in this case
                    //if we give them the actual values
                    Vector3 destination = Util.GetPlaneDestination(position);
                    troop.ForcePosition(destination);
                    troop.SetTargetLocation(position);
                    // Faces along the negated start position, which points toward the origin.
                    troop.ForceDirection(-destination);
                    troop.display.FadeIn();
                }
            }
            else
            {
                using (new ScopeProfiler("NonAirUnitSetup"))
                {
                    if (troop.ShouldWarpIn())
                    {
                        troop.display.DoWarpInTween();
                    }
                    else
                    {
                        troop.display.FadeIn(delegate()
                        {
                            //Do nothing
                        }, .5f);
                    }

                    troop.ForcePosition(position);
                    troop.ForceDirection(-position);
                }
            }

            troop.UpdateDisplayState();

            // With no master passed in, a masterBattleId other than -1 is resolved to a battle
            // entity.
            if (master == null && troopModel.masterBattleId != -1)
            {
                master = Util.FindBattleEntity(troopModel.masterBattleId);
            }

            if (master != null)
            {
                troop.SetTroopMaster(master);
            }

            // The troop goes through the same filtering and queuing as any other entity.
            GetInstance().AddToSimulation(troop);

            return troop;
        }
    }
    #endregion
}
