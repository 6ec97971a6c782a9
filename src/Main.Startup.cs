/*
 * Runs start-up and background upkeep for the game's main MonoBehaviour. Awake checks free disk
 * space and then calls StartInit. The init coroutines wait one frame at a time until shared flags
 * such as initConfigsComplete, initAssetsComplete and initLocComplete are all set, then set their
 * own flags for the next stage: controllerPrefabsReady gates InitWinMgr, and stuffNeedsHomeReady
 * gates the persistence flush. The endless tick coroutines then keep running on fixed intervals to
 * detect server lag, flush persistence batches, flush log and analytics batches, and update chat.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ElreVel.Dbat.Game;
using System.Security.Cryptography;
using System.Threading;

public partial class Main: MonoBehaviour
{
    /// <summary>
    /// Checks every 5 seconds how far the server connection has fallen behind. It shows a saving
    /// animation while the lag is noticeable, and shows a network error popup once the lag goes
    /// past an error cutoff.
    /// </summary>
    private IEnumerator GameBehindDetectionTick()
    {
        while (true)
        {
            using(new ScopeProfiler("GameBehindDetectionTick", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                // The download buffer counts down by 5 per pass to match the 5-second wait, so a
                // buffer of 12 becomes 7, then 2, then -3, and the buffer ends on the third pass.
                if(m_inAssetBundleDownloadingBufferTime)
                {
                    m_assetBundleDownloadingBufferTimeLeft -= 5.0f;
                    if(m_assetBundleDownloadingBufferTimeLeft <= 0.0f)
                    {
                        m_inAssetBundleDownloadingBufferTime = false;
                    }
                }
                // Lag is only judged while logged in and while no attack write, popup, idle or AFK
                // state, download buffer or soft reset is active, so none of those pauses counts
                // as server lag.
                if ( IsLoggedIn() && !GlobalVars.isWaitingForAttackToComplete && !GlobalVars.hasShownNetworkErrorPopup && !GlobalVars.isPossiblyIdle &&  !GlobalVars.isPossiblyAFK && !m_inAssetBundleDownloadingBufferTime && !GlobalVars.isInSoftReset)
                {
                    float timeBehind = (float)this.GetServer().GetCPUTimeBehind();
                    Int32 queueDepth = this.GetServer().GetQueueSize();
                    double latency = this.GetServer().GetMedianLatency();
                    double latencyInSec = latency / 1000.0;

                    // The notice threshold is raised to the median round-trip time when that is
                    // larger. With 1500 ms latency, timeBehind must reach at least 1.5 s before
                    // the notice fires.
                    bool noticeTimeBehind = (timeBehind >= Math.Max(GlobalVars.TIME_BEHIND_FOR_NOTICE, latencyInSec));
                    bool noticeQueueDepth = (queueDepth > GlobalVars.QUEUE_DEPTH_WARNING_THRESHOLD);

                        // Any one of the three conditions shows the saving animation, and the
                        // animation is hidden only on a pass where none of them holds.
                        bool maxTimeBehind = (timeBehind > GlobalVars.MAX_TIMEBEHIND_SEC);

                        if (noticeTimeBehind || noticeQueueDepth || maxTimeBehind)
                        {
                            {
                                WinMgr.GetInstance().ShowSavingAnimation();
                            }
                        }
                        else
                        {
                            WinMgr.GetInstance().HideSavingAnimation();
                        }

                        
                    // During a battle the error cutoff scales with latency but is capped at
                    // TIME_BEHIND_FOR_ERROR. For example, a coefficient of 2 and 400 ms latency
                    // give 0.8 s plus TIME_BEHIND_FOR_BATTLE_ERROR, and the result is never above
                    // the general limit.
                    double timeBehindLatencyCutoff =  (GlobalVars.AVG_LATENCY_COEFFICIENT * latency) / 1000.0;
                    double timeBehindValidCutoff = Math.Min(timeBehindLatencyCutoff + GlobalVars.TIME_BEHIND_FOR_BATTLE_ERROR, GlobalVars.TIME_BEHIND_FOR_ERROR);
                    if (GetInstance().battleMgr.IsBattleRaging() && timeBehind > timeBehindValidCutoff)
                    {
                        // Setting hasShownNetworkErrorPopup makes the guard above skip every later
                        // pass, so the popup appears once until something clears the flag.
                        // SharedInitOtherGameSystems clears it.
                        Util.ShowNetworkErrorPopup(GetServer().GetErrorType(), GetServer().GetErrorLog());
                        GlobalVars.hasShownNetworkErrorPopup = true;
                    }
                    else if (timeBehind > GlobalVars.TIME_BEHIND_FOR_ERROR || GetServer().GetSyncDelta() > GlobalVars.TIME_BEHIND_FOR_ERROR)
                    {
                        // Outside battle the popup is triggered either by CPU time behind or by
                        // the server sync delta going past the general limit.
                        Util.ShowNetworkErrorPopup(GetServer().GetErrorType(), GetServer().GetErrorLog());
                        GlobalVars.hasShownNetworkErrorPopup = true;
                    }
                }
            }
            // The wait sits outside the profiler scope, so the 5-second sleep is not counted as
            // work.
            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// Flushes queued persistence writes and server batches, spacing the passes by FLUSH_TIME_SEC,
    /// or by the server's last response time when that is slower.
    /// </summary>
    private IEnumerator FlushPersistenceBatchTick()
    {
        while(true)
        {
            // nextTick is reset on every pass, so a slow response stretches only the next wait.
            float nextTick = GlobalVars.FLUSH_TIME_SEC;
            using(new ScopeProfiler("FlushPersistenceBatchTick", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                // The game has been completely initialized, we are not in race mode and this player's outstanding attack write is complete
                if ( m_isPlayerLoaded && stuffNeedsHomeReady )
                {
                    // Persistence queues are only flushed once the player is loaded and
                    // SharedInitOtherGameSystems has finished, since that method sets
                    // stuffNeedsHomeReady at its end.
                    FlushPersistenceQueues();
                }

                // Batches already flushed during this tick, for example by FlushPersistenceQueues,
                // are not sent again. The per-tick flag is then cleared for the next pass.
                if(!m_server.HaveBatchesBeenFlushedThisTick())
                {
                    m_server.FlushAllBatches(ServerNXMREST.BatchType.NONE);
                }
                m_server.ResetBatchesFlushedThisTick();

                // Backs off when the server is slow. A last response of 8500 ms waits 8.5 s when
                // that exceeds FLUSH_TIME_SEC, and 90000 ms is capped at 60 s.
                float lastResponse = GetServer().GetLastResponseTimeMilliseconds() / 1000.0f;
                if(lastResponse > nextTick)
                {
                    nextTick = Mathf.Min(lastResponse, 60.0f);
                }
            }
            yield return new WaitForSeconds(nextTick);    
        }
    }

    /// <summary>
    /// Sends queued debug log entries every 3 seconds for the life of the component.
    /// </summary>
    private IEnumerator FlushSplunkBatchTick()
    {
        while (true)
        {
            DBG.ProcessSplunkBatch();
            yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Dispatches queued analytics events forever, at the interval ANALYTICS_FLUSH_TIME_SEC.
    /// </summary>
    private IEnumerator FlushAnalyticsTick()
    {
        while (true)
        {
            Analytics.Platform.DispatchAnalyticsEvents();
            yield return new WaitForSeconds(GlobalVars.ANALYTICS_FLUSH_TIME_SEC);
        }
    }

    /// <summary>
    /// Loads both splash textures and instantiates the splash prefab under uiRoot. The null check
    /// makes repeated calls do nothing until DestroySplashSprite runs.
    /// </summary>
    private void InitSplashSprite()
    {
        if(m_splashSprite == null)
        {
            softSplash = Resources.Load("UI/Source/splashScreens/NM_Logo") as Texture2D;
            hardSplash = Resources.Load("UI/Source/splashScreens/LANRATRA_Logo") as Texture2D;
            m_splashSprite = GameObject.Instantiate(Resources.Load("SplashSprite") as GameObject);
            // blackout refers to the same GameObject as m_splashSprite, not to a second instance.
            blackout = m_splashSprite;
            Util.Parent(m_splashSprite, uiRoot);
            m_splashTween = m_splashSprite.GetComponent<TweenAlpha>();
            m_splashTexture = m_splashSprite.GetComponent<UITexture>();
        }
    }

    /// <summary>
    /// Drops the texture and component references along with the GameObject, so InitSplashSprite
    /// can build a fresh splash later.
    /// </summary>
    public void DestroySplashSprite()
    {
        if(m_splashSprite != null)
        {
            softSplash = null;
            hardSplash = null;
            m_splashTween = null;
            m_splashTexture = null;
            GameObject.Destroy(m_splashSprite);
            m_splashSprite = null;
        }
    }

    /// <summary>
    /// Forces a full managed garbage collection on the calling thread.
    /// </summary>
    public static void NativeGC()
    {
        System.GC.Collect();
    }

    public static void SetLibGCDivisor( int divisor )
    {
    }

    public static void ExpandHeap( int bytes )
    {
    }

    /// <summary>
    /// Property to access the current runtime's BinaryDataFormat
    /// </summary>
    public BinaryDataFormat BinaryDataFormatPost
    {
        get
        {
            return GlobalVars.BinaryDataFormatPost;
        }
    }
    /// <summary>
    /// Like BinaryDataFormatPost, this only passes through the global setting and keeps no
    /// per-instance state.
    /// </summary>
    public BinaryDataFormat BinaryDataFormatResponseRequest
    {
        get
        {
            return GlobalVars.BinaryDataFormatResponseRequest;
        }
    }
    /// <summary>
    /// Entry point for start-up. Full initialisation runs only when enough disk space is free.
    /// Otherwise the user sees a native alert whose button does nothing, and StartInit is never
    /// called.
    /// </summary>
    private void Awake()
    {
        using(PrintProfileScope s = new PrintProfileScope("Main.Awake"))
        {
            SetLibGCDivisor(GlobalVars.LIB_GC_DIVISOR_DEFAULT);
            // -1 keeps the screen awake during loading. ResetScreenTimeout hands control back to
            // the system setting later.
            Screen.sleepTimeout = -1;

            // Recording the creating thread here is what IsMainThread compares against.
            MainThread = System.Threading.Thread.CurrentThread;

            using(PrintProfileScope LSES = new PrintProfileScope("LoadStepAwake"))
            {
                Analytics.GetEvent<LoadStepEvent>().Awake();
            }

            using(PrintProfileScope hs = new PrintProfileScope("HelpShiftInit"))
            {
                HelpShiftController.Init();
            }

            if(MemoryMgr.GetFreeDiskMB() < GlobalVars.OUT_OF_DISK_SPACE_THRESHOLD_MB)
            {
                Util.ForceSplunkLog("out_of_disk_space", false);
                NativeServices.ShowNativeAlert("Not enough disk space", "Please free disk space on your device", "Done", () => { }, true);
            }
            else
            {
                StartInit();
            }

            // Mark iOS caches as nonbackup
            IOUtil.DeviceSetNoBackup(Application.persistentDataPath);
            // The second call points at the Library folder that sits next to Documents, so both
            // folders are excluded from device backup whatever the disk check found.
            IOUtil.DeviceSetNoBackup(Application.persistentDataPath.Replace("/Documents", "/Library"));
        }
    }

    /// <summary>
    /// Returns true before Awake has stored MainThread, so any thread passes the check during that
    /// window.
    /// </summary>
    public static bool IsMainThread() { return object.ReferenceEquals(System.Threading.Thread.CurrentThread, MainThread) || MainThread==null; }

    /// <summary>
    /// Advances the engine's primary and secondary updates and logs, in milliseconds, the real time
    /// since the previous call.
    /// </summary>
    private void DbatUpdate()
    {
        Dbat.UpdatePrimary(Time.realtimeSinceStartup);
        Dbat.UpdateSecondary(Time.realtimeSinceStartup);

        double current = Time.realtimeSinceStartup;
        // On the first call the previous time is seeded with the current one, so the first logged
        // interval is 0 instead of the whole time since start-up.
        if (previousFixedUpdateTime == 0)
        {
            previousFixedUpdateTime = current;
        }
        // For example, calls at 10.000 s and 10.125 s log 125.
        Dbat.LogStat("Main/FixedUpdateInterval", (float)((current - previousFixedUpdateTime) * 1000));

        Dbat.Update(125);
        previousFixedUpdateTime = current;
    }

    /// <summary>
    /// Tick until the simulation has been initialized
    /// </summary>
    /// <returns></returns>
    private IEnumerator InitSimulation()
    {
        // Polls every frame until the world data and purchasing are ready and a login path (debug
        // interrupt, auto-login detection or dev login) has finished, then does the final setup
        // once and exits.
        while (!initSimulationComplete)
        {
            // TheGame (Server Data) has been populated
            if (GlobalVars.isWorldFinishedPopulating && initPurchasingComplete)
            {
                // Debug login shortcut
                if (hasBeenDebugInterrupted || initAutoLoginDetectComplete || devLoginMode)
                {
                    using(ScopeProfiler __ = new ScopeProfiler("InitSimulation", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
                    {
                        Application.targetFrameRate = GlobalVars.ApplicationTargetFramerate;
                        ResetScreenTimeout();

                        // we are ready
                        initSimulationComplete = true;
                        // Seeding lastInputTime at this point means idle detection counts from the
                        // end of loading, not from app launch.
                        GlobalVars.lastInputTime = GetLocalTime();
                        // Only deactivates the market window if it was opened during loading.
                        if (WinMgr.GetInstance().HasMarketWinBeenOpened())
                        {
                            WinMgr.GetInstance().marketWin.gameObject.SetActive(false);
                        }

                        Analytics.GetEvent<LoadStepEvent>().PassStep("5_FinishedLoading");
                        Analytics.GetEvent<LoadStepEvent>().FinishLoading();
                        Analytics.Platform.LoadAnalyticsEventsFromDisk();
                    }
                }
            }

            // Yielding 0 waits one frame, just as yielding null does.
            yield return 0;
        }
    }

    /// <summary>
    /// Starts the 30-second restore only when the timeout is not already the system setting.
    /// Repeated calls while it is overridden each start another coroutine.
    /// </summary>
    public void ResetScreenTimeout()
    {
        if(Screen.sleepTimeout != SleepTimeout.SystemSetting)
        {
            StartCoroutine(_ResetScreenTimeout());
        }
    }

    /// <summary>
    /// After 30 seconds, gives screen sleep control back to the device settings.
    /// </summary>
    private IEnumerator _ResetScreenTimeout()
    {
        yield return new WaitForSeconds(30);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// A positive integer stored under MAP_EDIT_KEY marks an unfinished map edit session. The user
    /// is offered a choice to resume it from the saved JSON file or to discard it.
    /// </summary>
    private void DoMapEditResumeCheck()
    {
        // A value of zero or less means there is no pending session and nothing is shown.
        int code = IOUtil.ReadIntValueFromLocalProfile(GlobalVars.MAP_EDIT_KEY);
        if(code > 0)
        {
            WinMgr.GetInstance().ShowOkCancelPopup(miscMessagesMgr.GetWithLoc("map_editor_continue_title"),
                                                     miscMessagesMgr.GetWithLoc("map_editor_continue_body"),
                                                     () => //OK Button
                                                     {
                                                        // Valid to use Json.Net (or rather our version of it) here
                                                        Dictionary<string, System.Object> json = Util.JsonDeserialize<Dictionary<string, System.Object>>(IOUtil.ReadTextFile(IOUtil.GetLocalFilePath(GlobalVars.MAP_EDIT_KEY, GlobalVars.MAP_EDIT_KEY)));
                                                        MapEditorData data = new MapEditorData();
                                                        // entityPositions and entitiesToBePlaced are read
                                                        // with the indexer, so a saved file missing either
                                                        // key throws and the marker is not cleared.
                                                        data.entityPositions = Util.JsonCoerceType<List<EntityPosition>>(json["entityPositions"]);
                                                        data.entitiesToBePlaced = Util.JsonCoerceType<List<int>>(json["entitiesToBePlaced"]);
                                                        
                                                        // layoutIndex and isWorldWar are optional, and the
                                                        // MapEditorData defaults stay in place when they are
                                                        // absent.
                                                        if(json.ContainsKey("layoutIndex"))
                                                        {
                                                            data.layoutIndex = Util.JsonCoerceType<int>(json["layoutIndex"]);
                                                        }
                                                        if(json.ContainsKey("isWorldWar"))
                                                        {
                                                            data.isWorldWar = Util.JsonCoerceType<bool>(json["isWorldWar"]);
                                                        }
                                                        
                                                        // The editor mode has to be started with the right
                                                        // world-war flag before the saved data is applied to
                                                        // it.
                                                        WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>().StartMapEditorMode(data.isWorldWar);
                                                        WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>().ResumeMapEditing(data);

                                                        // Both buttons reset the marker to 0, so the prompt
                                                        // is not offered again for the same session.
                                                        IOUtil.WriteIntValueToLocalProfile(GlobalVars.MAP_EDIT_KEY, 0);
                                                     },
                                                     () => //Cancel Button
                                                     {
                                                        IOUtil.WriteIntValueToLocalProfile(GlobalVars.MAP_EDIT_KEY, 0);
                                                     });
        }
    }

    /// <summary>
    /// Coroutine - boost chat thread
    /// </summary>
    /// <returns> A finite, possibly empty, sequence of yields </returns>
    IEnumerator ChatTick()
    {
        // Updates the chat client four times per second without end.
        while (true)
        {
            Cyletix.Chat.CTChat.Update();
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Sets up the core objects that every later init stage uses. It makes this component the
    /// static instance, reads the build and data versions, starts attribution tracking, and creates
    /// the entity tables, message managers and input arbitrator.
    /// </summary>
    private void InitCore()
    {
        Screen.sleepTimeout = -1;
        // m_instance is assigned before anything else can call GetInstance().
        m_instance = this;
        buildVersion = (BuildVersion)FindObjectOfType(typeof(BuildVersion));
        buildVersion.Init();

        // If no attribution component is assigned, it is looked up on a GameObject named "Adjust".
        // Tracking is only started when a component is found.
        if (adjustObject == null)
        {
            adjustObject = GameObject.Find("Adjust").GetComponent<com.adjust.sdk.Adjust>();
        }
        if (adjustObject != null)
        {
            string appToken = m_adjustAndroidToken;

            // Ship builds force the production environment. Other builds keep whatever the
            // component was set to.
            if (Util.IsShipBuild())
            {
                adjustObject.environment = com.adjust.sdk.AdjustEnvironment.Production;
            }

            com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig(
                    appToken,
                    adjustObject.environment);
            adjustConfig.setLogLevel(adjustObject.logLevel);
            adjustConfig.setEventBufferingEnabled(adjustObject.eventBuffering);
            adjustConfig.setLaunchDeferredDeeplink(adjustObject.launchDeferredDeeplink);

            adjustConfig.setAppSecret(0L, 0L, 0L, 0L, 0L);

            com.adjust.sdk.Adjust.start(adjustConfig);
        }

        dataVersion = DataVersion.GetInstance();
        dataVersion.Init();

        // If the cached data is from an older major version, the data version adopts the build's
        // major version with minor -1. For example, data 3.7 with build 4 becomes 4.-1.
        if (dataVersion.VersionMajor < buildVersion.VersionMajor)
        {
            dataVersion.VersionMajor = buildVersion.VersionMajor;
            dataVersion.VersionMinor = -1;
        }

        BlobDesc.StaticInit(SaveDataUtil.NEW_DEV_SAVE_VERSION);
        Tag.StaticInit();

        // Unhandled exceptions from any thread in the app domain are routed to
        // OnUnhandledException.
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        MainThreadQueue.Initialize();
        
        Util.InitPRNG();

        m_entitiesByUniqueId = new Dictionary<int, EntityController>();
        m_entitiesToRemove = new List<EntityController>();

        miscMessagesMgr = new MiscMessageMgr();
        flavorText = new FlavorTextMgr();

        m_entitiesInSimulation = new List<EntityController>();

        m_inputArbitrator = new GameInputArbitrator();
        m_inputArbitrator.Init();
        InputFilter.Init();

        m_onSoftResetCallbackList = new List<EntityController>();

        gameObject.AddComponent<RailsMgr>();

        m_configsHaveBeenInitOnce = false;

        m_md5 = MD5.Create();
        fuzzedServerTime = FuzzedLong.Create(ref mainCoefficients, -1);
    }
    
    /// <summary>
    /// Reads the saved reporting flag, which defaults to "false", and copies it into both the
    /// remembered value and the live global.
    /// </summary>
    void InitializeReportingSetting()
    {
        // Convert.ToBoolean accepts "True" or "False" in any letter case, which matches what
        // bool.ToString writes in RememberReportingSetting.
        SplunkConfigSetting = System.Convert.ToBoolean(IOUtil.ReadValueFromLocalProfile("useSplunk", "false"));
        GlobalVars.WriteToSplunk = SplunkConfigSetting;
    }

    /// <summary>
    /// Writes the reporting flag to the local profile only when the live value differs from the
    /// last saved one, so unchanged settings cause no writes.
    /// </summary>
    void RememberReportingSetting()
    {
        if (SplunkConfigSetting != GlobalVars.WriteToSplunk)
        {
            IOUtil.WriteValueToLocalProfile("useSplunk", GlobalVars.WriteToSplunk.ToString());
            SplunkConfigSetting = GlobalVars.WriteToSplunk;
        }
    }

    /// <summary>
    /// Re-runs the shared system setup after a soft reset. It waits until configs, assets and
    /// localisation are ready and until any start-up init has finished, so the two runs never
    /// overlap.
    /// </summary>
    private IEnumerator InitOtherGameSystemsOnSoftReset()
    {
        m_initOtherGameSystemsOnSoftResetRunning = true;
        // m_initOtherGameSystemsRunning is the flag set by InitOtherGameSystemsOnApplicationStart,
        // so a soft reset that happens during the first load waits for that load to end.
        while (!initConfigsComplete || !initAssetsComplete || !initLocComplete || m_initOtherGameSystemsRunning)
        {
            yield return 0;
        }
        using(new PrintProfileScope("InitOtherGameSystemsOnSoftReset"))
        {
            SharedInitOtherGameSystems();
        }
        m_initOtherGameSystemsOnSoftResetRunning = false;
    }

    /// <summary>
    /// Creates the game managers once at application start. SharedInitOtherGameSystems then
    /// initialises them and can initialise them again after a soft reset.
    /// </summary>
    void CreateOtherGameSystems()
    {
        using(ScopeProfiler s = new ScopeProfiler("CreateOtherGameSystems", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            ParticleEffectsMgr.instance = new ParticleEffectsMgr();
            AchievementMgr.instance = new AchievementMgr();

            replayTester = new ReplayTester();
            aoeManager = new AoeManager();
            citizenManager = gameObject.AddComponent<CitizenManager>();
            m_troopRequests = new List<TroopRequest>();
            m_delayedNavGridUpdates = new List<Bounds>();
            tagQuery = new TagQuery();

            // While in login keep, the existing world and simulation list are kept instead of
            // being replaced.
            if (!isInLoginKeep)
            {
                m_world = new World();

                m_entitiesInSimulation = new List<EntityController>();
            }
            tk2DSpriteAnimMgr = (tk2DAnimMgr)FindObjectOfType(typeof(tk2DAnimMgr));

            // One dirty flag is kept per BlobType value, so the array grows automatically when new
            // blob types are added.
            int saveTypeCount = System.Enum.GetValues(typeof(BlobType)).GetLength(0);
            m_saveBlobsDirty = new bool[saveTypeCount];
            for( int i = 0; i < saveTypeCount; i++ )
            {
                m_saveBlobsDirty[i] = false;
            }

            m_cameraInputHandler = m_inputArbitrator.GetCameraHelper();
            m_wwCameraInputHandler = m_inputArbitrator.GetWWCameraHelper();

            troopMgr = new TroopMgr();
            campaignMgr = new CampaignMgr();

            SpellMgr.instance = new SpellMgr();
            TimedQuestMgr.instance = new TimedQuestMgr();
            battleMgr = new BattleMgr();
            worldWarMgr = new WorldWarMgr();
            advisorModel = new AdvisorModel();

            healthBarMgr = new HealthBarMgr();

            m_updateEntityQueue = new HashSet<EntityController>();
        }
    }

    /// <summary>
    /// Creates and initialises all game systems once the configs, assets and localisation are
    /// loaded. It marks this as a loading-bar step and sets m_initOtherGameSystemsRunning so a
    /// soft-reset run waits for it.
    /// </summary>
    private IEnumerator InitOtherGameSystemsOnApplicationStart()
    {
        m_initOtherGameSystemsRunning = true;
        // Waits one frame per check until all three loaders report completion.
        while ( !initConfigsComplete || !initAssetsComplete || !initLocComplete )
        {
            yield return 0;
        }

        using(new PrintProfileScope("InitOtherSystems"))
        {
            WinMgr.GetInstance().StartLoadingBarStep("initOtherSystems");
            {
                CreateOtherGameSystems();
                SharedInitOtherGameSystems();

                // stuffNeedsHomeReady is reassigned here only when no soft-reset initialisation is
                // pending.
                if(!m_initOtherGameSystemsOnSoftResetRunning)
                {
                    stuffNeedsHomeReady = true;
                }
            }
            m_initOtherGameSystemsRunning = false;
            WinMgr.GetInstance().FinishLoadingBarStep("initOtherSystems");
        }
    }

    /// <summary>
    /// Initialises or resets the managers, the world, the cameras and audio. Both the start-up path
    /// and the soft-reset path call it.
    /// </summary>
    void SharedInitOtherGameSystems()
    {
        using(ScopeProfiler s = new ScopeProfiler("SharedInitOtherGameSystems", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            // The flag is cleared first and set again at the end, so if any step throws it stays
            // false and FlushPersistenceBatchTick stops flushing persistence queues.
            stuffNeedsHomeReady = false;
            
            battleMgr.Init();
            Screen.sleepTimeout = -1;

            WinMgr.GetInstance().LoadToolTip();

            if (Util.IsReallyMobileDevice())
            {
                GlobalVars.FIGHT_SPEEDUP_ENABLED = false;
            }

            m_currentPlayState = GamePlayState.Home;
            m_fixedUpdateCount = 0;
            // Integer division gives one world unit per screen pixel. A 1080-pixel-high screen
            // gives size 540, and 1081 also gives 540.
            Camera.main.orthographicSize = Screen.height / 2;
            uiCamera.GetComponent<Camera>().orthographicSize = 1;

            ConfigMgr.StaticInit();
            SpriteConversionMgr.StaticInit();
            
            AchievementMgr.instance.Init(gameConfig.achievements);
            SpellMgr.instance.Init();
            QuestMgr.instance.Init(gameConfig.quests);
            TimedQuestMgr.instance.Init(gameConfig.timedQuests);
            PlayerStatusQuery.SetServer(m_server);

            // In login keep the world is not re-initialised, but the code below still reads its
            // size from the existing m_world.
            if(!isInLoginKeep)
            {
                m_world.Init(GlobalVars.WorldWidth, GlobalVars.WorldHeight);
                m_world.m_showDebug = gridDebug;
                Util.SetWorld(m_world);
            }

            // The offset is half the world size. For example, a 100×60 world gives (50, 30, 0).
            worldOffset = new Vector3(m_world.Width / 2.0f, m_world.Height / 2.0f, 0);

			m_cameraInputHandler = m_inputArbitrator.GetCameraHelper();
            m_wwCameraInputHandler = m_inputArbitrator.GetWWCameraHelper();

            troopMgr.Init();
            campaignMgr.Reset();

            worldWarMgr.Init();

            battleMgr.Reset();
            battleMgr.ResetBattleConfig();

            UpdateDelegate.Start();

            AudioMgr.Initialize();
            OffScreenNotifMgr.Instance.Init();


            // Re-enabling this flag lets persistence flushing resume. Clearing the popup flag lets
            // GameBehindDetectionTick report errors again.
            stuffNeedsHomeReady = true;
            GlobalVars.hasShownNetworkErrorPopup = false;
        }
    }

    /// <summary>
    /// Initialises the window manager only after the loaders are done and InitWinControllerPrefabs
    /// has set controllerPrefabsReady. That makes the HUD wiring happen first.
    /// </summary>
    private IEnumerator InitWinMgr()
    {
        initWinMgrComplete = false;
        m_initWinMgrRunning = true;
        // initWinMgrComplete is cleared at the start, so a rerun reports as incomplete until
        // WinMgr.Init has returned.
        while ( !initConfigsComplete || !controllerPrefabsReady || !initAssetsComplete || !initLocComplete )
        {
            yield return null;
        }
        using(new ScopeProfiler("InitWinMgr", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            WinMgr.GetInstance().Init();
            initWinMgrComplete = true;
            m_initWinMgrRunning = false;
        }
    }

    public void SetBattleConfig(BattleConfig bc)
    {
        m_currentBattleConfig = bc;
    }

    /// <summary>
    /// Registers the scene's WinMgr component with WinMgr.SetInstance, passes it the UI roots, and
    /// attaches the debug terminal to the manager's terminal window.
    /// </summary>
    void InitEarlyUI()
    {
        GameObject WinMgrGo = GameObject.Find("WinMgr");
        // This throws if the scene has no GameObject named "WinMgr" or if that object has no
        // WinMgr component.
        WinMgr.SetInstance(WinMgrGo.GetComponent<WinMgr>());
        WinMgr.GetInstance().UIRoot = uiRoot;
        WinMgr.GetInstance().SafeUIRoot = safeUIRoot;
        terminalHelper = gameObject.AddComponent<TerminalHelper>();
        terminalHelper.InitTerminal(WinMgr.GetInstance().terminalWin.GetComponent<Terminal>());
    }

    /// <summary>
    /// Connects the HUD's buttons and debug label to the window manager and activates the HUD. It
    /// then sets controllerPrefabsReady, which releases InitWinMgr.
    /// </summary>
    private IEnumerator InitWinControllerPrefabs()
    {
        controllerPrefabsReady = false;
        m_initWinControllerPrefabsRunning = true;
        // Uses the same three readiness flags as the other init coroutines and checks them once
        // per frame.
        while (!initConfigsComplete || !initAssetsComplete || !initLocComplete)
        {
            yield return null;
        }
        using(new PrintProfileScope("InitWinControllerPrefab"))
        {
            WinMgr.GetInstance().StartLoadingBarStep("initWinController");
            {
                WinMgr.GetInstance().addCitizenButton = WinMgr.GetInstance().hudWin.addCitizensButton;
                WinMgr.GetInstance().addGemButton = WinMgr.GetInstance().hudWin.addCrownsButton;
                
                DebugTextDisplay.staticDebugLabel = WinMgr.GetInstance().hudWin.debugTextLabel;

                WinMgr.GetInstance().hudWin.gameObject.SetActive(true);

                // Both flags are set together inside the loading-bar step, so InitWinMgr can start
                // on a later frame.
                controllerPrefabsReady = true;
                m_initWinControllerPrefabsRunning = false;
            }
            WinMgr.GetInstance().FinishLoadingBarStep("initWinController");
        }
    }
}
