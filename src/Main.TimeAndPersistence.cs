/*
 * Queues and runs spell casts, rebuilds and resets world state, decides when game data may be
 * written to the server, computes game clocks, and starts replays and single-player attacks.
 * Persistence passes through ShouldPersist, which weighs login, play state, test and god modes,
 * replay and friendly battle. UpdateEntity then either queues the entity during attacks or writes
 * it through m_server at once. SavePlayerModel and SaveCampaignData only raise flags, while the
 * Immediate variants and SavePlayerCommon send blobs right away without waiting. Time comes from
 * the server time captured at login plus local elapsed time, and replays are shifted back by the
 * offset that CreateTimeSinceReplayAndBattleStartTime records, while the battle starters fill
 * m_currentBattleConfig for the IsIn* helpers to read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Holds at most one pending cast: while m_hasQueuedSpellCast is set, later requests are
    /// dropped rather than replacing the queued one.
    /// </summary>
    public void QueueSpellCast(TagEnum spell, Vector3 isoPosToUse, EntityController ec, bool ignoreCooldown)
    {
        if (!m_hasQueuedSpellCast)
        {
            m_hasQueuedSpellCast = true;
            // Only the x and y of the iso position are kept; z is discarded and later rebuilt as
            // 0.
            m_queuedSpellToCast = new SpellMgr.CastSpellConfig() { spellToCast = spell, posX = isoPosToUse.x, posY = isoPosToUse.y };
        }
    }

    /// <summary>
    /// Runs a cast, reports the result to the player, and, outside replays, consumes the spell and
    /// records a replay command so the same cast can be replayed later.
    /// </summary>
    public void InternalCastQueuedSpellNow(SpellMgr.CastSpellConfig spellConfig)
    {
        // Both coordinates are rounded to one decimal before the cast and before the config is
        // recorded, so the live cast and the replayed command use identical positions, for example
        // 3.46 becomes 3.5 and 1.04 becomes 1.0.
        spellConfig.posX = (float)System.Math.Round(spellConfig.posX, 1);
        spellConfig.posY = (float)System.Math.Round(spellConfig.posY, 1);

        // The cast is made with no caster entity and false for the last flag, so queued casts are
        // never tied to a specific controller.
        bool castSpellSuccess = SpellMgr.instance.CastSpell(spellConfig.spellToCast, new Vector3(spellConfig.posX, spellConfig.posY, 0.0f), null, false);

        if (castSpellSuccess)
        {
            AudioMgr.Play(spellConfig.spellToCast, AudioClipAction.Place);

            // A battle start is signalled only when no battle is raging or finishing, so a spell
            // cast mid-battle does not restart it; SetPlayerStartAttack still runs on every
            // successful cast.
            if(!Main.GetInstance().battleMgr.IsBattleRaging() && !Main.GetInstance().battleMgr.IsFinishingBattle())
            {
                Main.GetInstance().battleMgr.SignalBattleStart(BattleMgr.BattleStartReason.TroopSpell);
            }
            Main.GetInstance().battleMgr.SetPlayerStartAttack();
        }
        else
        {
            // The cooldown message takes priority over the tactic-failed message; if neither
            // condition holds, the failure stays silent.
            if (SpellMgr.instance.OnCooldown(spellConfig.spellToCast))
            {
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown")));
            }
            else if (SpellMgr.ShouldDisplayTacticCastFailed(spellConfig.spellToCast))
            {
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("tactic_cast_failed")));
            }
        }

        // In a replay the cast comes from a recorded command, so it must neither consume a spell
        // again nor be recorded a second time.
        if (m_currentPlayState != GamePlayState.Replay)
        {
            if (castSpellSuccess)
            {
                // Since replay is already excluded above, this effectively separates friendly
                // battles: there the spell is only marked used, with no removal and no immediate
                // save.
                if (Main.GetInstance().ShouldSaveInBattle())
                {
                    Main.GetInstance().pm.RemoveSpell(spellConfig.spellToCast);

                    // No queue: write now in case the player tries to exit immediately.
                    Main.GetInstance().SavePlayerModelImmediate();
                }
                else
                {
                    Main.GetInstance().pm.MarkSpellUsed(spellConfig.spellToCast);
                }
            }
            if (m_replay != null)
            {
                // The command is stamped with m_fixedUpdateCount, which ResetForNewWorldLoad
                // zeroes, so the stamp counts fixed updates from the latest world load.
                m_replay.data.AddCommand(new SpellCastReplayCommand(spellConfig), m_fixedUpdateCount);
            }

        }
    }

    /// <summary>
    /// Requests only accumulate here; ResetForNewWorldLoad clears the list.
    /// </summary>
    public void QueueTroopRequest(TroopRequest tr)
    {
        m_troopRequests.Add(tr);
    }

    /// <summary>
    /// Repacks every building: all of them are lifted off the world grid, then placed again one at
    /// a time, largest footprint first, at a spot found from the origin, and each one is persisted
    /// through UpdateEntity.
    /// </summary>
    public void SqueezeBase()
    {
        List<EntityController> buildings = new List<EntityController>();
        // Every building is removed before any is re-placed, so the cells they used are free when
        // the placement search runs.
        foreach (EntityController building in tagQuery.Get(TagEnum.building))
        {
            buildings.Add(building);
            Main.GetInstance().m_world.RemoveObjectBuilding(building);
        }

        // want to move the bigger buildings first so they have a better chance to not overlap.
        buildings.Sort(delegate (EntityController bA, EntityController bB)
            {
                // The comparer orders by footprint, largest first: sizes 4, 9, 1 sort to 9, 4, 1;
                // equal sizes return 0, and List.Sort is unstable, so their relative order is not
                // fixed.
                if (bA.GetFootprintSize() > bB.GetFootprintSize())
                    return -1;
                else if (bB.GetFootprintSize() > bA.GetFootprintSize())
                    return 1;
                else
                    return 0;
            }
        );

        foreach (EntityController building in buildings)
        {
            building.ForcedUpdateDisplay();

            Vector3 posToUse;
            // The return value is ignored, so posToUse is used exactly as FindCanPlaceSpot leaves
            // it.
            Util.FindCanPlaceSpot(building, out posToUse, Vector3.zero);
            building.UpdatePositionAndWorldGrid(posToUse);

            Main.GetInstance().m_world.StartObjectBuilding(building);
            // The position is marked safe before UpdateEntity, which may still skip the write when
            // ShouldPersist returns false.
            building.isobody.MarkPositionSafeForPersistence();

            // Persist.
            Main.GetInstance().UpdateEntity(building);
        }

        // Used only for the log line below; it does not affect placement.
        bool ftueWasFinished = Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0;
        DBG.Log("Base Squeezed. Was FTUE Completed: " + ftueWasFinished, DBG.LogSeverity.WARN);
    }

    /// <summary>
    /// Tears down per-world state before a new world loads: projectiles, citizens, counters,
    /// entities, grid, tag index, queues and particles, all inside one profiled scope.
    /// </summary>
    public void ResetForNewWorldLoad()
    {
        using(new ScopeProfiler("ResetForNewWorldLoad", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            BattleMgr.battleCounter++;
            Projectile.StopAllProjectiles();

            citizenManager.Reset();
            FloodSearchManager.Reset();

            LineHelper.Reset(); // Must happen before GameObjectFactory.DismissObject is called.
            EntityController.count = 0;
            EntityController.ResetCountByType();
            GlobalVars.emissaryCounter = 0;
            GlobalVars.isWorldFinishedPopulating = false;
            Util.ResetDebugReferenceTracker();
            Util.ResetUnhandledExceptionBool();

            noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Reset();

            // m_entitiesInSimulation can be null before any world has loaded; when present, every
            // entity is dismissed first and both lists are cleared after the loop.
            if(m_entitiesInSimulation != null)
            {
                foreach (EntityController go in m_entitiesInSimulation)
                {
                    RemoveFromSimulation(go);
                    HealthBarMgr.HideHealthBar(go);
                    GameObjectFactory.DismissObject(go, true);
                }

                m_entitiesToRemove.Clear();
                m_entitiesInSimulation.Clear();
            }

            // The world grid, AoE state and spells are reset only after all entities have been
            // dismissed.
            m_world.Reset();
            aoeManager.Reset();

            SpellMgr.instance.Reset();

            // The unique-id map and the tag index are cleared last among the entity stores, so
            // GetObjectByUniqueId and tagQuery return nothing until the next world populates them.
            m_entitiesByUniqueId.Clear();
            tagQuery.Clear();

            m_troopRequests.Clear();
            m_onHarvestSaveObjects.Clear();

            // Restarts the tick counter used to stamp replay commands.
            m_fixedUpdateCount = 0;

            ParticleEffectsMgr.instance.ClearAllParticleSystems();

            // Runs after everything has been dismissed, so the low-memory pass sees the emptied
            // world.
            Util.OnLowMemoryNotification();
        }
    }

    /// <summary>
    /// Returns null for unknown ids instead of throwing.
    /// </summary>
    public EntityController GetObjectByUniqueId(int id)
    {
        if (m_entitiesByUniqueId.ContainsKey(id))
        {
            return m_entitiesByUniqueId[id];
        }

        return null;
    }

    /// <summary>
    /// Returns true only when logged in, in an attack state, and neither a combat test nor god mode
    /// is active; callers such as UpdateEntity then queue the write instead of sending it.
    /// </summary>
    public bool ShouldQueuePersist()
    {
        // If the player is playing or is currently logged in and lost connection to the network
        // we should queue the persist commands. This will prevent the local client from getting too far ahead from the server.
        if (IsLoggedIn())
        {
            // This is to prevent combat tests from persisting.
            if (GlobalVars.isDoingCombatTest || godMode)
            {
                return false;
            }

            if (IsInAttackState())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Decides whether a write may reach the server. isInLoginKeep short-circuits to true before
    /// every other check, including the replay and friendly-battle vetoes. When logged in, map
    /// editor, replay, visit, combat test or god mode give false, and a non-attack state gives
    /// true. In an attack, world war gives false unless fromPlayerModel is set; otherwise the
    /// result is true if fromPlayerModel is set or the target is a real person. For example, an
    /// entity update in a single-player attack gives false, but a player-model save in the same
    /// attack gives true.
    /// </summary>
    private bool ShouldPersist(bool fromPlayerModel = false)
    {
        if (isInLoginKeep)
        {
            return true;
        }

        bool shouldPersist = false;

        if (IsLoggedIn())
        {
            if (GlobalVars.inMapEditorMode || m_currentPlayState == GamePlayState.Replay
                    || m_currentPlayState == GamePlayState.Visit || GlobalVars.isDoingCombatTest || godMode)
            {
                shouldPersist = false;
            }
            else if (IsInAttackState())
            {
                // fromPlayerModel lets player-model and campaign saves pass the world-war veto
                // that blocks entity writes.
                if (GetInstance().battleMgr.IsWorldWar() && !fromPlayerModel)
                {
                    shouldPersist = false;
                }
                else if (fromPlayerModel || IsAttackingRealPerson())
                {
                    shouldPersist = true;
                }
            }
            else
            {
                shouldPersist = true;
            }
        }
        else
        {
            shouldPersist = false;
        }

        // These final overrides force false even when the branches above chose true, and log an
        // error each time.
        if (GetInstance().IsInReplay())
        {
            DBG.Log("Trying to persist something during a replay", DBG.LogSeverity.ERROR);
            shouldPersist = false;
        }

        if (GetInstance().IsInFriendlyBattle())
        {
            DBG.Log("Trying to persist something during a friendly battle", DBG.LogSeverity.ERROR);
            shouldPersist = false;
        }

        return shouldPersist;
    }

    /// <summary>
    /// Entities collect here until ResetEverything replaces the list.
    /// </summary>
    public void AddToSoftResetCallbackList(EntityController ec)
    {
        m_onSoftResetCallbackList.Add(ec);
    }

    public void ResetCampaigns()
    {
        campaignMgr.ResetCampaigns();
    }

    /// <summary>
    /// Full soft reset of the session and its managers; it does nothing before the simulation has
    /// initialised or while isInLoginKeep is set.
    /// </summary>
    public void ResetEverything()
    {
        if (!initSimulationComplete || isInLoginKeep)
        {
            return;
        }

        ChangeTileset("default");

        gemModifier = 0;

        initChatComplete = false;
        GlobalVars.inPersistenceError = false;
        m_inputArbitrator.ResetEverything();
        forceLogin = false;

        campaignMgr.ResetCampaigns();

        // The global random seed goes back to 0 on every reset.
        Util.SetGlobalRandomSeed(0);

        QuestMgr.instance.Reset();
        pm.PlayerModelReset();
        troopMgr.Reset();

        citizenManager.Reset();
        CleanupFromBattle();
        worldWarMgr.Reset();
        advisorModel.Reset();
        RailsMgr.Instance.Reset();

        SpecialDealMgr.instance.ResetDeal();

        // A new list is assigned instead of calling Clear, so any other reference to the old list
        // keeps its entries.
        m_onSoftResetCallbackList = new List<EntityController>();
    }

    /// <summary>
    /// Only the first library returned by the tag query is reset; it does nothing when there is
    /// none.
    /// </summary>
    public void CheatResetLibrary()
    {
        ReadOnlyCollection<EntityController> buildings = tagQuery.Get(TagEnum.library);
        if (buildings.Count > 0)
        {
            buildings[0].ResetLibraryResearch();
        }
    }

    /// <summary>
    /// Moves the foreground grass material to the low-fill render queue, logging a warning when the
    /// expected object or material cannot be found.
    /// </summary>
    private void AdjustForLowFillRate()
    {
        bool didAdjust = false;

        GameObject terrainForeground = GameObject.Find("Terrain_Foreground");

        if (terrainForeground)
        {
            MeshRenderer meshRenderer = terrainForeground.GetComponent<MeshRenderer>();

            if (meshRenderer && meshRenderer.materials.Length >= 1)
            {
                // Reading Renderer.materials instantiates per-renderer copies, which Unity names
                // with the " (Instance)" suffix that the check below expects.
                Material mat = meshRenderer.materials[0];
                if (mat.name == "Grass_Background (Instance)")
                {
                    mat.renderQueue = GlobalVars.RENDERQUEUE_LOW_FILL_GRASS_BACKGROUND;
                    didAdjust = true;
                }
            }
        }

        if (!didAdjust)
        {
            DBG.Log("AdjustForLowFillRate: Failed to optimize grass due to content change to Terrain_Foreground", DBG.LogSeverity.WARN);
        }
    }

    /// <summary>
    /// Does nothing unless Util.IsReallyMobileDevice returns true.
    /// </summary>
    public void ForceQuitApplication()
    {
        if (Util.IsReallyMobileDevice())
        {
            CloseApplication();
        }
    }

    /// <summary>
    /// Mixes two sources: the major number comes from buildVersion and the minor from dataVersion,
    /// so build major 5 with data minor 12 gives "5.12", or just "12" when minorVersionOnly is set.
    /// </summary>
    public string GetDataVersion(bool minorVersionOnly = false)
    {
        if (minorVersionOnly)
        {
            return dataVersion.VersionMinor.ToString();
        }
        else
        {
            return buildVersion.VersionMajor.ToString() + "." + dataVersion.VersionMinor.ToString();
        }
    }

    /// <summary>
    /// Sets up logging: static init of profiler, memory and DBG, identical settings for five
    /// categories, then the local profile is opened so the show-level preferences can be read from
    /// it before the file logger is attached.
    /// </summary>
    private void InitDebug()
    {
        PrintProfiler.StaticInit();
        MemoryMgr.StaticInit();
        DBG.StaticInit();
        DBG.RegisterCallback();

        // This is a struct assigned field by field, so each AddLogSetting call receives its own
        // copy: file and output logging are on and server logging is off in all three setting
        // slots.
        DBG.DebugLogSettings logToAll;
        logToAll.ShouldLogToFile = true;
        logToAll.ShouldLogToOutput = true;
        logToAll.ShouldLogToServer = false;

        //Main
        DBG.AddLogSetting(
            DBG.Category.Main,
            logToAll,
            logToAll,
            logToAll
            );

        // Temp
        DBG.AddLogSetting(
            DBG.Category.Temp,
            logToAll,
            logToAll,
            logToAll
            );

        //System
        DBG.AddLogSetting(
            DBG.Category.System,
            logToAll,
            logToAll,
            logToAll
            );

        // Localization
        DBG.AddLogSetting(
            DBG.Category.Localization,
            logToAll,
            logToAll,
            logToAll
            );

        DBG.AddLogSetting(
            DBG.Category.Omniata,
            logToAll,
            logToAll,
            logToAll
            );

        //Get save file location
        IOUtil.CreateOrLoadLocalProfile("default");

        // These reads depend on the profile opened just above, and each falls back to "NORMAL"
        // when the key is absent.
        string showInfoLogsPref = IOUtil.ReadValueFromLocalProfileRoot("showInfoLogsPref", "NORMAL");
        string showWarningLogsPref = IOUtil.ReadValueFromLocalProfileRoot("showWarningLogsPref", "NORMAL");
        string showErrorLogsPref = IOUtil.ReadValueFromLocalProfileRoot("showErrorLogsPref", "NORMAL");

        DBG.SetShowInfo(showInfoLogsPref);
        DBG.SetShowWarn(showWarningLogsPref);
        DBG.SetShowError(showErrorLogsPref);

        DBG.SetFileLogger(IOUtil.WriteToLogFile);
    }

    /// <summary>
    /// Records the battle start time and how far the unwarped clock now is past it. For example,
    /// with now at 1,000,500 s and time at 1,000,000 s the offset is 500 s, which getTime subtracts
    /// during replay so the clock restarts at the original battle time.
    /// </summary>
    public void CreateTimeSinceReplayAndBattleStartTime(double time)
    {
        m_originalBattleStartTime = time;
        m_timeSinceReplay = Main.getUnwarpedTime() - time;
    }

    /// <summary>
    /// In a replay it returns the value stored by CreateTimeSinceReplayAndBattleStartTime;
    /// otherwise it reads the current replay's data, so GetReplay must return a replay at that
    /// point.
    /// </summary>
    public static double GetOriginalBattleStartTime()
    {
        if (GetInstance().IsInReplay())
        {
            return m_originalBattleStartTime;
        }

        return GetInstance().GetReplay().data.GetOriginalBattleStartTime();
    }
    /// <summary>
    /// Any objects that need to persist after close goes here.
    /// </summary>
    public void CoreClose()
    {
        // Always preserve these lines of codes at the top.
        #region System
        {
            // PrintProfiler is the most important - should go first always. Do not remove these comments either, directly below this will do a printout.
            PrintProfiler.PrintProfileLog(true);
            DBG.Log("CoreClose", DBG.LogSeverity.INFO);
            IOUtil.CloseLocalProfile();
        }
        DBG.UnRegisterCallback();
        #endregion
        // No codes that can throw exception below here.
    }

    /// <summary>
    /// Seconds version of the unwarped clock, derived from the milliseconds value.
    /// </summary>
    public static double getUnwarpedTime()
    {
        return GetUnwarpedTimeMilliseconds() / 1000.0;
    }

    /// <summary>
    /// Under TimeLock, -1 in serverTimeAtLogin means no server time is known yet, so plain local
    /// time is returned. Otherwise the server time at login is advanced by local elapsed time:
    /// server 1,000,000 ms, local at login 999,000 ms and local now 1,005,000 ms give 1,006,000 ms.
    /// </summary>
    public static double GetUnwarpedTimeMilliseconds()
    {
        lock(TimeLock)
        {
            if (serverTimeAtLogin == -1)
            {
                return GetLocalTimeMiliseconds();
            }

            double timeDiff = GetLocalTimeMiliseconds() - localTimeAtLogin;

            return serverTimeAtLogin + timeDiff;
        }
    }

    /// <summary>
    /// Game clock in seconds: the unwarped time plus timeOffset, with the offset forced to 0 in
    /// ship builds, and shifted back by m_timeSinceReplay while in a replay.
    /// </summary>
    public static double getTime()
    {
        double time = timeOffset;

        if (Util.IsShipBuild())
        {
            time = 0.0; // NEVER TOUCH THIS LINE! EVERYTHING YOU TOUCH IS WRONG!
        }

        if (GetInstance().IsInReplay())
        {
            return Main.getUnwarpedTime() + time - m_timeSinceReplay;
        }
        else
        {
            return Main.getUnwarpedTime() + time;
        }
    }

    /// <summary>
    /// Measured from epochStart in UTC, so it does not depend on the device time zone.
    /// </summary>
    public static double GetLocalTimeMiliseconds()
    {
        return (System.DateTime.UtcNow - epochStart).TotalMilliseconds;
    }

    public static double GetLocalTime()
    {
        return GetLocalTimeMiliseconds() / 1000.0;
    }

    /// <summary>
    /// The cast truncates toward zero, so 1.999 seconds becomes 1.
    /// </summary>
    public static int ConvertToUnixEpochSeconds(System.DateTime dateTime)
    {
        return (int)ConvertToUnixEpochFractionalSeconds(dateTime);
    }

    /// <summary>
    /// Rounds to whole milliseconds before dividing, so 1234.6 ms becomes 1235 ms and then 1.235 s.
    /// </summary>
    public static double ConvertToUnixEpochFractionalSeconds(System.DateTime dateTime)
    {
        return System.Math.Round((dateTime - epochStart).TotalMilliseconds, 0) / 1000.0;
    }

    /// <summary>
    /// Inserts a new entity on the server. ShouldPersist check only.
    /// </summary>
    public void InsertEntity(EntityController go)
    {
        // Checks run in order: the persist gate, then silent skipping of should_not_persist
        // entities, and then a defender throws before any layout or position state is touched.
        if (!ShouldPersist()) { return; }
        if (Tag.HasTag(go, TagEnum.should_not_persist)) { return; }

        if (Tag.HasTag(go, TagEnum.defender))
        {
            throw new System.Exception("Tried to save gameObject that has a defender tag!");
        }

        // A valid multi-layout has its layouts invalidated; any other entity has its layouts
        // synced before insertion.
        if (go.IsValidMultiLayout())
        {
            go.SetInvalidLayouts();
        }
        else
        {
            go.SyncLayouts();
        }

        go.isobody.MarkPositionSafeForPersistence();
        m_server.InsertGameObject(go);
    }

    /// <summary>
    /// Inserts all entities on the server that belong to the player id. ShouldPersist check
    /// only.
    /// </summary>
    public void InsertEntitiesOfPlayer(PlayerID id, IEnumerable<EntityController> gos)
    {
        // The defender check throws on the first offending entity, before m_server receives any of
        // the batch.
        if (!ShouldPersist()) { return; }

        foreach (EntityController go in gos)
        {
            if (Tag.HasTag(go, TagEnum.defender))
            {
                throw new System.Exception("Tried to save gameObject that has a defender tag!");
            }

            if (go.IsValidMultiLayout())
            {
                // preserveLayoutsOfInsertedEntities works once: it is reset to false after the
                // insert below, but an early return from ShouldPersist leaves it set for the next
                // call.
                if (preserveLayoutsOfInsertedEntities == false)
                {
                    go.SetInvalidLayouts();
                }
            }
            else
            {
                go.SyncLayouts();
            }

            go.isobody.MarkPositionSafeForPersistence();

            // An invalid owner id is only logged; the entity is still inserted.
            if (go.pm.id.id <= 0)
            {
                DBG.Log("PM server id invalid, invalidId=" + go.pm.id.id + " goName=" + go.name + " goUniqueId=" + go.uniqueId + " ", DBG.LogSeverity.SEVERE);
            }
        }

        m_server.InsertGameObjectsOfPlayer(id, gos);
        preserveLayoutsOfInsertedEntities = false;
    }

    /// <summary>
    /// False whenever no battle config exists.
    /// </summary>
    public bool IsInHomeDefense()
    {
        if (m_currentBattleConfig != null)
        {
            return m_currentBattleConfig.gameState == GamePlayState.Home_Defense;
        }

        return false;
    }

    /// <summary>
    /// Reports false in replays regardless of the config flag.
    /// </summary>
    public bool IsAttackingRealPerson()
    {
        if (m_currentBattleConfig != null && !GetInstance().IsInReplay())
        {
            return m_currentBattleConfig.isAttackingRealPerson;
        }

        return false;
    }

    /// <summary>
    /// Updates an entity on the server. ShouldPersist check only.
    /// </summary>
    public void UpdateEntity(EntityController go, System.Action OnComplete = null)
    {
        // Order matters: the persist gate and should_not_persist skip come first, an invalid owner
        // id is only logged, a defender throws, and then the write is either queued during attacks
        // or sent directly. The queued path keeps only the entity, so OnComplete is invoked only
        // through the direct m_server call.
        using (new ScopeProfiler("Main.UpdateEntity", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            if (!ShouldPersist()) { return; }
            if (Tag.HasTag(go, TagEnum.should_not_persist)) { return; }

            if (go.pm.id.id <= 0)
            {
                DBG.Log("PM server id invalid, invalidId=" + go.pm.id.id + " goName=" + go.name + " goUniqueId=" + go.uniqueId + " ", DBG.LogSeverity.SEVERE);
            }

            if (Tag.HasTag(go, TagEnum.defender))
            {
                throw new System.Exception("Tried to save gameObject that has a defender tag!");
            }

            if (ShouldQueuePersist())
            {
                QueueEntityUpdate(go);
            }
            else
            {
                m_server.UpdateGameObject(go, OnComplete);
            }
        }
    }

    /// <summary>
    /// Updates an entity on the server. ShouldPersist check only.
    /// This also returns a data to the OnComplete callback, which includes the object's server ID and "now", the current server time.
    /// </summary>
    public void UpdateEntityAndGetData(EntityController go, System.Action<Dictionary<string, object>> OnComplete)
    {
        // Calls m_server directly with no ShouldPersist, tag or queue checks, so it writes in
        // whatever play state it is called from.
        m_server.UpdateGameObjectAndGetData(go, OnComplete);
    }

    /// <summary>
    /// Updates all entities on the server that belong to the player id. ShouldPersist check only.
    /// </summary>
    public void UpdateEntitiesOfPlayer(PlayerID id, IList<EntityController> gos)
    {
        using (new ScopeProfiler("Main.UpdateEntitiesOfPlayer", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            if (!ShouldPersist()) { return; }

            foreach (EntityController go in gos)
            {
                if (Tag.HasTag(go, TagEnum.defender))
                {
                    throw new System.Exception("Tried to save gameObject that has a defender tag!");
                }
            }

            // Queues only in a multiplayer attack on a real person, which reads
            // m_currentBattleConfig, so a config must exist in that state; every other state sends
            // the batch at once.
            if (m_currentPlayState == GamePlayState.Attack_Multi_Player && m_currentBattleConfig.isAttackingRealPerson)
            {
                foreach (EntityController go in gos)
                {
                    QueueEntityUpdate(go);
                }
            }
            else
            {
                m_server.UpdateGameObjectsOfPlayer(id, gos);
            }
        }
    }

    /// <summary>
    /// Appends without checking whether the entity is already queued.
    /// </summary>
    private void QueueEntityUpdate(EntityController go)
    {
        m_updateEntityQueue.Add(go);
    }

    /// <summary>
    /// Deletes a given entity on the server. ShouldPersist check only.
    /// </summary>
    public void DeleteGameObject(EntityController go)
    {
        // Only the persist gate applies; no tag checks are made before the delete.
        if (!ShouldPersist()) { return; }
        m_server.DeleteGameObject(go);
    }

    /// <summary>
    /// Saves the player model for the player.
    /// </summary>
    public void SavePlayerModel()
    {
        // A missing or unloaded model is only logged; the flag is still set when ShouldPersist
        // allows it.
        if (Main.GetInstance().pm == null || !Main.GetInstance().pm.HasBeenLoaded())
        {
            DBG.Log("There was a problem while downloading updates, please restart the application.", DBG.LogSeverity.SEVERE);
        }

        // Passing true lets this save through during attacks, including world war, as
        // ShouldPersist explains.
        if (ShouldPersist(true))
        {
            m_savePlayerModelFlag = true;
        }
    }

    /// <summary>
    /// Saves the player model immediately for the player; bypasses queue.
    /// </summary>
    public void SavePlayerModelImmediate()
    {
        // Sends the model blob at once with no ShouldPersist check, and the cloud chunk is cleared
        // right after the call without waiting for the empty callback.
        DBG.Log("Persisting player model");

        // No wait: not a big deal.
        m_server.UpdatePlayerBlob(player.id, Player.PlayerBlobType.Model, pm.GetSaveData(true, false), delegate() { });
        pm.ClearCloudChunk();
    }

    /// <summary>
    /// Writes the defender's model blob at once; nothing is sent when battleMgr or the defender
    /// model is null.
    /// </summary>
    public void SavePlayerModelImmediate_Defender()
    {
        DBG.Log("Persisting player model - defender");
        if (battleMgr != null)
        {
            PlayerModel defender = battleMgr.GetDefenderModel();
            if (defender != null)
            {
                m_server.UpdatePlayerBlob(defender.id, Player.PlayerBlobType.Model, defender.GetSaveData(true, false), delegate () { });
            }
        }
    }

    /// <summary>
    /// Saves the campaign data.
    /// </summary>
    public void SaveCampaignData()
    {
        // Like SavePlayerModel, this only raises a flag, using the player-model rules of
        // ShouldPersist.
        if (ShouldPersist(true))
        {
            m_saveCampaignDataFlag = true;
        }
    }

    /// <summary>
    /// Harvested entities collect here until ProcessOnHarvestSave saves them together;
    /// ResetForNewWorldLoad also clears the list.
    /// </summary>
    public void OnHarvestSave(EntityController ec)
    {
        m_onHarvestSaveObjects.Add(ec);
        m_lastHarvestTime = GlobalVars.ON_HARVEST_SAVE_COOLDOWN;
    }

    /// <summary>
    /// Each entity goes through UpdateEntity's own checks, then one SavePlayerState runs, and the
    /// list is cleared even when those saves were skipped.
    /// </summary>
    private void ProcessOnHarvestSave()
    {
        foreach (EntityController ec in m_onHarvestSaveObjects)
        {
            UpdateEntity(ec);
        }

        SavePlayerState();
        m_onHarvestSaveObjects.Clear();
    }

    /// <summary>
    /// Starts a defer window that cannot be nested, as the assert shows. Save attempts that reach
    /// the defer check in SavePlayerCommon are counted, and EndDeferSavePlayerState turns any
    /// number of them, for example three, into a single SavePlayerState.
    /// </summary>
    public void StartDeferSavePlayerState()
    {
        DBG.Assert(m_doDeferSavePlayerState == false, string.Empty);
        m_doDeferSavePlayerState = true;
        m_deferSavePlayerStateCount = 0;
    }

    public void EndDeferSavePlayerState()
    {
        DBG.Assert(m_doDeferSavePlayerState == true, string.Empty);
        m_doDeferSavePlayerState = false;

        // The flag is cleared before this call, so the catch-up save is not deferred again; it is
        // a SavePlayerState even if the deferred attempts came from SavePlayerEventState.
        if (m_deferSavePlayerStateCount > 0)
        {
            SavePlayerState();
            m_deferSavePlayerStateCount = 0;
        }
    }

    /// <summary>
    /// Saves the player state.
    /// </summary>
    public bool SavePlayerCommon()
    {
        // Shared gate for player saves; it returns true only after the blob update has been sent.
        // The defer counter is bumped only after the persist, population and resetting checks
        // pass, so attempts rejected earlier are never replayed.
        using(new ScopeProfiler("Main.SavePlayerCommon", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            if (!ShouldPersist())
            {
                return false;
            }

            if (!GlobalVars.isWorldFinishedPopulating)
            {
                DBG.Log("Trying to save player state while world not ready", DBG.LogSeverity.SEVERE);
                return false;
            }

            if (GlobalVars.isResetting)
            {
                DBG.Log("Trying to save player state while resetting", DBG.LogSeverity.SEVERE);
                return false;
            }

            if (m_doDeferSavePlayerState)
            {
                m_deferSavePlayerStateCount++;
                return false;
            }

            // Saving is refused anywhere but the peaceful home state.
            if (!IsAtPeacefulHome())
            {
                DBG.Log("Trying to save playerstate while not at home");
                return false;
            }

            if (!pm.HasBeenLoaded())
            {
                DBG.Log("Trying to save playerstate while not loaded");
                return false;
            }

            using(new ScopeProfiler("IOUtil.WriteValueToLocalProfile", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                // This is useful info for local debug: When we log in we can see which map we are on, even in an FTUE.
                IOUtil.WriteValueToLocalProfile("starting_map", pm.id.name);
            }

            // No wait: not a big deal.
            m_server.UpdatePlayerBlobs(player.id, delegate() { });
            return true;
        }
    }

    public void SavePlayerState()
    {
        using (new ScopeProfiler("Main.SavePlayerState", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            // After the common save succeeds, storage and troop camp entities are updated as one
            // batch.
            if (SavePlayerCommon())
            {
                List<EntityController> gos = new List<EntityController>();
                gos.AddRange(tagQuery.Get(TagEnum.storage));
                gos.AddRange(tagQuery.Get(TagEnum.troop_camp));
                // An empty set is skipped; the owner id is taken from the first entity and used
                // for the whole batch.
                if (gos.Count > 0) {
                    UpdateEntitiesOfPlayer(gos[0].pm.GetPlayerID(), gos);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as SavePlayerState, but for event buildings and event blessings.
    /// </summary>
    public void SavePlayerEventState()
    {
        using (new ScopeProfiler("Main.SavePlayerEventState", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            if (SavePlayerCommon())
            {
                List<EntityController> gos = new List<EntityController>();
                gos.AddRange(tagQuery.Get(TagEnum.event_building));
                gos.AddRange(tagQuery.Get(TagEnum.event_blessing));
                if (gos.Count > 0) {
                    UpdateEntitiesOfPlayer(gos[0].pm.GetPlayerID(), gos);
                }
            }
        }
    }

    /// <summary>
    /// No ShouldPersist or home-state gate applies here; both blobs are sent at once without
    /// waiting.
    /// </summary>
    public void SavePlayerEventProgressState()
    {
        // No wait: not a big deal.
        m_server.UpdatePlayerBlob(player.id, Player.PlayerBlobType.Model, pm.GetSaveData(true, false), delegate () { }); //Save the player model blob first because it might have caused some quest updates.
        // No wait: not a big deal.
        m_server.UpdatePlayerBlob(player.id, Player.PlayerBlobType.Quest, QuestMgr.instance.GetSaveData(), delegate () { });
    }

    /// <summary>
    /// Saves the state of the world
    /// </summary>
    public void SaveWorld()
    {
        // Every simulation entity has its initialOwnerId set from its current owner, including
        // ones filtered out below, before the persistent subset is inserted.
        if (!ShouldPersist()) { return; }

        foreach (EntityController simulationObject in m_entitiesInSimulation)
        {
            simulationObject.initialOwnerId = simulationObject.pm.id.id;
        }

        InsertEntitiesOfPlayer(player.id, GetPersistentObjectsFromList(m_entitiesInSimulation));
    }
    /// <summary>
    /// Saves the state of the world
    /// </summary>
    public void DeleteAndInsertEverything()
    {
        // Hands the player model and the persistent subset to one server call, after the same
        // persist gate.
        if (!ShouldPersist()) { return; }
        m_server.DeleteAndInsertEverything(player.id, pm,
            GetPersistentObjectsFromList(m_entitiesInSimulation));
    }

    /// <summary>
    /// Serialises each entity to JSON and wraps it as an "objects" blob keyed by its uniqueId,
    /// carrying the local player's id and name.
    /// </summary>
    private IEnumerable<BlobDesc> CreateBulkSaveItemsFromEntities(IEnumerable<EntityController> entities)
    {
        List<BlobDesc> result = new List<BlobDesc>();

        foreach (EntityController entity in entities)
        {
            string json = Util.JsonSerialize(Util.GameObjectToDictionary(entity), SerializationSettings.all);

            BlobDesc desc = new BlobDesc();
            desc.PlayerId = player.id.id;
            desc.PlayerName = player.id.name;
            desc.BlobType = "objects";
            desc.BlobKey = entity.uniqueId;
            desc.Data = json;

            result.Add(desc);
        }

        return result;
    }

    public ICollection<EntityController> GetSimulationObjectsUsingTag(TagEnum tagLookup)
    {
        return GetObjectsUsingTagFromList(m_entitiesInSimulation, tagLookup);
    }

    /// <summary>
    /// A HashSet collapses duplicates and does not keep the input order.
    /// </summary>
    public ICollection<EntityController> GetObjectsUsingTagFromList(ICollection<EntityController> gameObjects, TagEnum tagLookup)
    {
        ICollection<EntityController> result = new HashSet<EntityController>();

        foreach (EntityController go in gameObjects)
        {
            if (Tag.HasTag(go, tagLookup))
            {
                result.Add(go);
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps only active entities that carry none of the listed runtime or background tags and are
    /// not group children; the result is a HashSet with no fixed order.
    /// </summary>
    public ICollection<EntityController> GetPersistentObjectsFromList(ICollection<EntityController> gameObjects)
    {
        ICollection<EntityController> result = new HashSet<EntityController>();

        foreach (EntityController go in gameObjects)
        {
            if (!go.gameObject.activeSelf) { continue; }
            if (Tag.HasTag(go, TagEnum.play_area)) { continue; }
            if (Tag.HasTag(go, TagEnum.fixed_background)) { continue; }
            if (Tag.HasTag(go, TagEnum.citizen)) { continue; }
            if (Tag.HasTag(go, TagEnum.peasant)) { continue; }
            if (Tag.HasTag(go, TagEnum.troop)) { continue; }
            if (Tag.HasTag(go, TagEnum.defender)) { continue; }
            if (Tag.HasTag(go, TagEnum.gravestone)) { continue; }
            if (Tag.HasTag(go, TagEnum.toll_collector)) { continue; }
            if (Tag.HasTag(go, TagEnum.emissary_guard)) { continue; }
            if (Tag.HasTag(go, TagEnum.crown_dock)) { continue; }
            if (Tag.HasTag(go, TagEnum.crownPassBoatContainer)) { continue; }
            if (go.GetGroupChild().isChild) { continue; }

            result.Add(go);
        }

        return result;
    }

    /// <summary>
    /// Maps era names to campaign numbers: dawn and stone reset, bronze is 2, iron is 3, and
    /// classical and every later era use 4; unknown names do nothing.
    /// </summary>
    public void SetCampaign(string campaignName)
    {
        switch (campaignName)
        {
            case "dawn":
            case "stone":
                campaignMgr.ResetCampaigns();
                break;
            case "bronze":
                campaignMgr.SetCampaign(2);
                break;
            case "iron":
                campaignMgr.SetCampaign(3);
                break;
            case "classical":
                campaignMgr.SetCampaign(4);
                break;
            case "medieval":
            case "gunpowder":
            case "enlightenment":
            case "industrial":
            case "global":
                campaignMgr.SetCampaign(4);
                break;
        }
    }

    public bool IsInReplay()
    {
        return GetCurrentPlayState() == GamePlayState.Replay;
    }

    public bool IsInSinglePlayerAttack()
    {
        return GetCurrentPlayState() == GamePlayState.Attack_Single_Player;
    }

    public bool IsInMultiplayerPlayerAttack()
    {
        return GetCurrentPlayState() == GamePlayState.Attack_Multi_Player;
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so m_currentBattleConfig is read only during a multiplayer
    /// attack.
    /// </summary>
    public bool IsInRealMultiplayerPlayerAttack()
    {
        return GetCurrentPlayState() == GamePlayState.Attack_Multi_Player && m_currentBattleConfig.isAttackingRealPerson;
    }

    public bool IsInFriendlyBattle()
    {
        return GetCurrentPlayState() == GamePlayState.Attack_Friendly_Battle;
    }

    /// <summary>
    /// m_replay is dereferenced only when the state is Replay.
    /// </summary>
    public bool IsInFriendlyChallengeReplay()
    {
        return GetCurrentPlayState() == GamePlayState.Replay && m_replay.data.IsFriendlyChallenge();
    }

    /// <summary>
    /// The check order guards m_replay against null before its data is read.
    /// </summary>
    public bool ShouldReplayLogData()
    {
        return !ScalabilityMgr.IsLowEndDevice() && IsInReplay() && m_replay != null && m_replay.data.HasBattleLog();
    }

    public bool ShouldBattleLogData()
    {
        return !GetInstance().IsAtPeacefulHome() && !IsInReplay() && !IsInSinglePlayerAttack() && GlobalVars.EnableReplayDebug;
    }

    public bool ShouldSaveInBattle()
    {
        return !IsInReplay() && !IsInFriendlyBattle();
    }

    /// <summary>
    /// True only in a world war that is neither a friendly battle nor a friendly challenge replay
    /// and has no challenge message; ContinueStartReplay sets a challenge message for friendly
    /// replays, which turns coalitions off.
    /// </summary>
    public bool ShouldApplyCoalitions()
    {
        return GetInstance().battleMgr.IsWorldWar() && !GetInstance().IsInFriendlyBattle()
            && !GetInstance().IsInFriendlyChallengeReplay() && GetInstance().battleMgr.GetBattleConfig().challengeMessage == null;
    }

    public bool IsVisiting()
    {
        return GetCurrentPlayState() == GamePlayState.Visit;
    }

    /// <summary>
    /// Landmarks are marked dirty before the replay is built.
    /// </summary>
    public void StartReplay(Replay replay, AttackHistoryData ahd, System.Action OnReplayComplete = null, bool isWorldWar = false, bool isFriendlyBattle = false)
    {
        FloodSearchManager.DirtyAllLandmarks(); // in case the landmark collection was stale, this helps fix player summons bugs.

        ContinueStartReplay(replay, ahd, OnReplayComplete, isWorldWar, isFriendlyBattle);
    }

    /// <summary>
    /// Closes an open world-war window, stores the replay and its completion callback, then builds
    /// a replay config that gathers no home troops and saves no replay, and starts the battle with
    /// it.
    /// </summary>
    void ContinueStartReplay(Replay replay, AttackHistoryData ahd, System.Action OnReplayComplete = null, bool isWorldWar = false, bool isFriendlyBattle = false)
    {
        if (WinMgr.GetInstance().IsWorldWarActive())
        {
            WinMgr.GetInstance().HideWorldWar();
        }

        m_replay = replay;
        m_OnReplayComplete = OnReplayComplete;

        m_currentBattleConfig = new BattleConfig();
        m_currentBattleConfig.gatherHomeTroops = false;
        m_currentBattleConfig.saveReplay = false;
        m_currentBattleConfig.replay = replay;
        m_currentBattleConfig.isReplay = true;
        m_currentBattleConfig.timedDecision = false;
        m_currentBattleConfig.gameState = GamePlayState.Replay;
        m_currentBattleConfig.attackerModel = replay.data.attackerModel;
        m_currentBattleConfig.defenderModel = replay.data.defenderModel;
        m_currentBattleConfig.isWorldWar = isWorldWar;

        if (isFriendlyBattle)
        {
            // An empty ChallengeMessage marks the replay as friendly; only its non-null value is
            // checked, as in ShouldApplyCoalitions.
            m_currentBattleConfig.challengeMessage = new ChallengeMessage();
        }

        GlobalVars.useWorldWarLayout = isWorldWar;
        Debug.Log("Replay url: " + replay.m_replayUrl);

        if (GlobalVars.WriteToSplunk)
        {
            Util.ForceSplunkLog("replay=" + replay.m_replayUrl, false, DBG.LogSeverity.SEVERE);
        }

        Main.GetInstance().battleMgr.Start(m_currentBattleConfig, null, ahd);
    }

    public bool HasReplayAttackStarted()
    {
        return m_replay != null && m_replay.HasAttackStarted();
    }

    /// <summary>
    /// Clears m_replay, so HasReplayAttackStarted returns false, then starts a single-player attack
    /// on the named local map that gathers home troops and saves a replay, using a fresh PlayerID
    /// copied from the player model.
    /// </summary>
    public void StartPredefinedMapAttack(string mapName)
    {
        m_replay = null;

        m_currentBattleConfig = new BattleConfig();
        m_currentBattleConfig.gatherHomeTroops = true;
        m_currentBattleConfig.saveReplay = true;
        m_currentBattleConfig.timedDecision = false;
        m_currentBattleConfig.localMapLoadId = mapName;
        m_currentBattleConfig.attackerModel = pm;
        m_currentBattleConfig.gameState = GamePlayState.Attack_Single_Player;
        m_currentBattleConfig.playerId = new PlayerID();
        m_currentBattleConfig.playerId.name = pm.id.name;
        m_currentBattleConfig.playerId.id = pm.id.id;
        m_currentBattleConfig.isSinglePlayerAttack = true;

        battleMgr.Start(m_currentBattleConfig, null, null);
    }
}
