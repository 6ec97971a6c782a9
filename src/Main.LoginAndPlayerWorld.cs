#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;
using UnityEngine;

#endregion

public partial class Main : MonoBehaviour
{
    #region Util

    private void GenerateLocalFileHash(out string hash, out long seed, out int hashVersion)
    {
        hashVersion = 2;
        seed = DateTime.UtcNow.Ticks;
        string filePath = IOUtil.GetLocalFilePath("xmlConfig.bxml", "Configs");
        if (File.Exists(filePath) == false)
        {
            seed = 0;
            hash = string.Empty;
            return;
        }

        if (Util.IsShipBuild() == false && (Util.IsMobileDevice() == false || (disableXMLConfigDownload && !GlobalVars.isAutomatedBuild)))
        {
            seed = 12345;
            hash = string.Empty;
            return;
        }

        using (new SetLibGCDivisorScope(GlobalVars.LIB_GC_DIVISOR_SAVE_MEMORY, GlobalVars.LIB_GC_DIVISOR_DEFAULT))
        {
            try
            {
                byte[] bytes = IOUtil.ReadFileBytes(filePath);

                byte[] seedBytes = Encoding.UTF8.GetBytes(seed.ToString());

                byte[] totalBytes = new byte[bytes.Length + (seedBytes.Length * 2)];

                seedBytes.CopyTo(totalBytes, 0);
                bytes.CopyTo(totalBytes, seedBytes.Length);
                seedBytes.CopyTo(totalBytes, seedBytes.Length + bytes.Length);

                byte[] hashBytes = MD5.Create().ComputeHash(totalBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i]);
                }

                hash = sb.ToString();

            }
            catch (Exception e)
            {
                DBG.Log("[Configs] Error Generating File Hash: " + e, DBG.LogSeverity.ERROR);
                seed = 0;
                hash = string.Empty;
            }
        }
        NativeGC();
    }

    #endregion

    #region Login, Profile and Configs

    private void LoginPreparation()
    {
        bool xigncodeEnabled = false;
        #if XIGNCODE
        xigncodeEnabled = true;
        #endif

        if (xigncodeEnabled)
        {
            GetServer().GetXigncodeSeed(delegate(string seed) {
                string cookie = XHelper.GetCookie(seed);
                SingleLogin(cookie);
            });
        }
        else
        {
            SingleLogin(null);
        }
    }

    private void SingleLogin(string xcCookie)
    {
        using (new PrintProfileScope("SingleLogin"))
        {
            int configVersionToReceive = dataVersion.VersionMinor;
            if (!File.Exists(IOUtil.GetLocalFilePath("xmlConfig.bxml", "Configs")))
            {
                configVersionToReceive = 1;
            }

            if (GlobalVars.ForceNextConfigDownload)
            {
                GlobalVars.ForceNextConfigDownload = false;
                m_isRestarting = true;
                configVersionToReceive = 1;
            }

            string hash;
            long seed;
            int hashVersion;
            using (new ScopeProfiler("GenerateLocalFileHash", ProfileCategory.General, true))
            {
                GenerateLocalFileHash(out hash, out seed, out hashVersion);
            }
            BundleUtil.Variant variant = BundleMgr.GetDeviceVariant();
            GetServer().SingleLogin(userId, m_uniqueDeviceId, buildVersion.VersionMajor, configVersionToReceive, hash, seed,
                hashVersion, Main.S3_BUCKET, buildVersion.AssetBundlesBranch,
                UnityEngine.Application.platform.ToBuildTargetString(), variant.Compression.ToString(),
                variant.Quality.ToString(), string.Empty, LocMgr.instance.Language,
                LocMgr.instance.GetLocVersion(), Analytics.Platform.GetAPIKey(), xcCookie,
                buildVersion.OverrideConfig, SingleLoginCallback);
        }
    }

    public string GetDeviceId()
    {
        return m_uniqueDeviceId;
    }

    private void PrivateSingleLoginCallback(int status, Dictionary<string, object> data)
    {
        WinMgr.GetInstance().FinishLoadingBarStep("login");
        if (Analytics.IsInProgress<LoadStepEvent>())
        {
            Analytics.GetEvent<LoadStepEvent>().PassStep("2_LoginReceived");
        }

        switch (status)
        {
        case 200:
            #region Login OK
            DBG.Log("SINGLE LOGIN OK");

            GlobalVars.SetSwitches(data);

            if (data != null && data.ContainsKey("evo"))
	        {
		        string evo = (string) data["evo"];

                if ((evo.Equals("worm")) && (data.ContainsKey("blc")))
                {
                    string reason = data["blc"].ToString();
                    Util.RaisePopup_Warn(reason);
                }
                else if ((evo.Equals("cocoon")) && (data.ContainsKey("hbr")))
                {
                    double banHours = Double.Parse(data["hbr"].ToString());
                    string banReason = "ban_reason_suspicious_activity";

                    Util.RaisePopup_TempBan(banReason, banHours);
                    return;
                }
                else if (evo.Equals("moth"))
                {
                    string banReason = "ban_reason_suspicious_activity";
                    Util.RaisePopup_PermaBan(banReason);
                    return;
                }
	        }

            if (data != null && data.ContainsKey("pendingattack"))
            {
                bool isBeingScouted = (bool)data["pendingattack"];

                if (isBeingScouted == true)
                {
                    GlobalVars.isUnderAttack = true;
                }
            }

            if (data != null && data.ContainsKey("splunk_report"))
            {
                bool isSplunkReport = (bool)data["splunk_report"];
                GlobalVars.WriteToSplunk = isSplunkReport;
                DBG.Log("Splunk report key found and set to [" + isSplunkReport + "]");
            }

            if (ScalabilityMgr.IsLowEndDevice())
            {
                GlobalVars.EnableReplayDebug = false;
            }
            else
            {
                if (data != null && data.ContainsKey("battle_diag"))
                {
                    GlobalVars.EnableReplayDebug = Convert.ToBoolean(data["battle_diag"]);
                }
            }

            bool newUser = false;
            if (data != null && data.TryGetValue("userId", out var userIdField))
            {
                userId = (int) userIdField;

                if (data.ContainsKey("recovered_from_device_id"))
                {
                    AdMgr.InitPlayer(userId);
                }
            }

            WinMgr.GetInstance().loadinGlobeWin.versionLabel.text = pid;
            WinMgr.GetInstance().loadinGlobeWin.versionLabel.gameObject.SetActive(true);

            if (data != null && data.TryGetValue("new_user", out var newUserField))
            {
                newUser = (bool)newUserField;
            }

            bool shouldDownloadConfigs = false;
            bool needToForceUpdate = false;

            if (data != null && data.TryGetValue("minor_version", out var minorVersionField))
            {
                dataVersion.VersionMinor = (int)minorVersionField;
                needToForceUpdate = true;

                //if needToForceUpdate happens during app download, we need to update assetbundles
                if (m_isRestarting) shouldDownloadConfigs = true;
            }

            bool triggerCheckAssetbundles = false;

            if (needToForceUpdate)
            {
                InitConfigs(true);
                triggerCheckAssetbundles = true;
            }
            else if (m_configsHaveBeenInitOnce == false)
            {
                //we want to init configs only during initial login
                InitConfigs(false);
                triggerCheckAssetbundles = true;
            }
            else //this means we don't actually init the configs at all
            {
                initConfigsComplete = true;
            }

            if (GlobalVars.isInAssetBundleFailure)
            {
                shouldDownloadConfigs = true;
                triggerCheckAssetbundles = true;
            }

            string locFilename = null;
            long locFilesize = 0;
            if (data != null && data.TryGetValue("loc_filename", out var locFilenameField))
            {
                locFilename = (string) locFilenameField;
                if (data.TryGetValue("loc_filesize", out var locFilesizeField))
                {
                    locFilesize = Convert.ToInt64(locFilesizeField);
                }
            }

            if (data != null && data.TryGetValue("time", out var serverTimeAtLoginField))
            {
                serverTimeAtLogin = (long)serverTimeAtLoginField;
                localTimeAtLogin = GetLocalTimeMiliseconds();
                timeCheatingDetected = false;
                
                // if it's the first connection of this app run or if the last time sync was more than the AFK time ago then we should reset the day counter to give a warning to the player
                if (data.TryGetValue("timeSinceLastSyncMillis", out var timeSinceLastSyncFromMainLoginMillis))
                {
                    long timeSinceLastSyncMillisLong = Int64.Parse(timeSinceLastSyncFromMainLoginMillis.ToString());
                    if (GlobalVars.firstConnectedLoginTime == 0 || timeSinceLastSyncMillisLong > GlobalVars.AFK_TIME_MILLIS)
                    {
                        GlobalVars.firstConnectedLoginTime = serverTimeAtLogin;
                    }
                }
                else
                {
                    GlobalVars.firstConnectedLoginTime = serverTimeAtLogin;
                }
            }
            else
            {
                GlobalVars.firstConnectedLoginTime = (long) GetUnwarpedTimeMilliseconds();
            }

            if (GlobalVars.CoalitionDynamicPricingEnabled && data != null && data.TryGetValue("coalition_costs", out var coalitionCosts))
            {
                gameConfig.coalitionConfig.GetFromServer(coalitionCosts as Dictionary<string, object>);
            }

            AdMgr.InitIronSource(userId);
            InitLeagueRankings();

            InitCoroutines coroutineRunner = initCoroutines;
            coroutineRunner.StartCoroutine(InitLocalization(locFilename, shouldDownloadConfigs, locFilesize));

            InitPlayer();

            GatherPermissions();

            using (new ScopeProfiler("AssetBundleInit", ProfileCategory.General, true))
            {
                if (triggerCheckAssetbundles)
                {
                    InitAssets();
                }
            }

            if (data != null)
            {
                coroutineRunner.StartCoroutine(LoadPlayer(userId, newUser, data));
            }
            m_isRestarting = false;
            GlobalVars.isResetting = false;

            if (pm.GetTotalStat(TagEnum.STAT_PUSH_NOTIFY_PROMPT) > 0)
            {
                NativeServices.RegisterRemoteNotifications();
            }

            if (Analytics.IsInProgress<LoadStepEvent>())
            {
                Analytics.GetEvent<LoadStepEvent>().PassStep("3_LoginFinished");
            }
            #endregion
            break;
        case 310:
            Analytics.GetEvent<ErrorEvent>()
                .Error("client_outdated", "SingleLoginCallback", buildVersion.VersionMajor.ToString());
            ShowAppUpdateScreen();
            break;
        case 407:
            Analytics.GetEvent<ErrorEvent>()
                .Error("unauthorized_device", "SingleLoginCallback", buildVersion.VersionMajor.ToString());
            ShowUnauthorizedDeviceScreen();
            break;
        case 406:
            WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("error_two_devices_title"),
                miscMessagesMgr.GetWithLoc("error_two_devices_body") + "\n" +
                GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") +
                GetInstance().pid, SoftReset, miscMessagesMgr.GetWithLoc("action_try_again"));
            GlobalVars.inPersistenceError = true;
            Util.ForceSplunkLog("Another device logged into this account", false, DBG.LogSeverity.SEVERE);
            break;
        case 501:
            Analytics.GetEvent<ErrorEvent>().Error("server_exception", "SingleLoginCallback", buildVersion.VersionMajor.ToString());
            break;
        };
    }

    private void SingleLoginCallback(int status, Dictionary<string, object> data)
    {
        PrivateSingleLoginCallback(status, data);
    }

    private void InitLeagueRankings()
    {
        GetInstance().GetServer().GetLeagueRankingData(delegate(Dictionary<string, object> rankingData) {
            if (rankingData != null)
            {
                GameConfig.PopulateLeagueRatings(gameConfig, rankingData);
            }
        });
    }
    
    private void InitIAP(BXmlDocument xmlConfig)
    {
        Util.ClearStringBuilder(ref stringBuilder);
        bool autoLogin = IOUtil.ReadBoolFromLocalProfileRoot("auto_login", false);
        if (Util.IsMobileDevice() || autoLogin)
        {
            BXmlNodeCollection iapsConfigs = xmlConfig.Root.FindChild("IAPS").FindChildren("IAP");
            IEnumerator configEnum = iapsConfigs.GetEnumerator();
            while (configEnum.MoveNext())
            {
                BXmlNode config = (BXmlNode)configEnum.Current;
                PurchaseItemInit purchase = new PurchaseItemInit();
                try
                {
                    string googleProductId = Util.BXmlString(config, "google", string.Empty);
                    string iTunesProductId = Util.BXmlString(config, "ios", string.Empty);
                    purchase.iTunesProductId = iTunesProductId;
                    purchase.googleProductId = googleProductId;
                    stringBuilder.Append("*** Adding IAP ");
                    stringBuilder.Append(iTunesProductId);
                    stringBuilder.AppendLine();
                    m_purchaseMgr.AddPurchasableItem(purchase);
                }
                catch (System.Exception ex)
                {
                    string errorString = "Exception adding IAP: " + config.Attributes.ToString() + " " + ex.ToString();
                    stringBuilder.AppendLine(errorString);
                    DBG.Log(errorString, DBG.LogSeverity.ERROR, DBG.Category.IAP);
                }
            }
            m_purchaseMgr.SetConfigsFinished();
        }
        if (stringBuilder.Length > 0)
        {
            DBG.Log(stringBuilder.ToString());
        }
        Util.ClearStringBuilder(ref stringBuilder);
    }
    // Android BETA check
    private void StartAndroidBetaCheck(System.Action onComplete)
    {
        StartCoroutine(AndroidBetaCheck(onComplete));

    }

    private IEnumerator AndroidBetaCheck(System.Action onComplete)
    {
        DBG.Log("Android Beta Check Starting");
        onComplete();
        yield return 0;
    }

    public void CacheHomeObjects()
    {
        if (!IsAtPeacefulHome())
        {
            return;
        }

        List<string> serializedObjects = new List<string>();
        ICollection<EntityController> persistentObjects = GetPersistentObjectsFromList(m_entitiesInSimulation);
        foreach (EntityController entity in persistentObjects)
        {
            if (entity)
            {
                Dictionary<string, object> jsonDic = Util.GameObjectToDictionary(entity);
                jsonDic["ownerPlayerId"] = entity.GetOwnerPlayerId().id;
                serializedObjects.Add(Util.JsonSerialize(jsonDic));
            }
        }

        homeObjectCache = serializedObjects;
    }
    public void RestoreHomeObjects(System.Action<List<EntityController>> onComplete)
    {
        List<EntityController> entities = new List<EntityController>();

        if (homeObjectCache != null)
        {
            foreach (string json in homeObjectCache)
            {
                Dictionary<string, object> worldData = Util.JsonDeserialize<Dictionary<string, object>>(json);
                int ownerId = (int)worldData["ownerPlayerId"];
                if (ownerId != pm.id.id)
                {
                    // This should never be possible but lets check just to be safe!
                    DBG.Log("Found foreign object in the home object cache!", DBG.LogSeverity.ERROR);
                    Analytics.GetEvent<ErrorEvent>()
                        .Error("invalid_home_object_cache", "found_foreign_object", (string) worldData["entityId"]);
                    entities.Clear();
                    break;
                }

                EntityController entity = GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string) worldData["entityId"]), pm, worldData);
                entities.Add(entity);
            }
        }

        if (entities.Count > 0)
        {
            onComplete(entities);
            return;
        }
        else
        {
            DBG.Log("The home object cache was invalid! Loading from server instead.", DBG.LogSeverity.WARN);
            Analytics.GetEvent<ErrorEvent>()
                .Error("invalid_home_object_cache", "cache_empty", string.Empty);
            m_server.GetPlayerGameObjectsFromPersistence(pm.id, pm, delegate(Dictionary<string, object> worldData) {
                onComplete(Util.GetEntitiesFromJSONData(worldData, pm));
            });
        }
    }

    #endregion

    #region FTUE and App State

    private void PreparePlayerWorld(Dictionary<string, object> data, bool newUser) {
        if (m_needToForceUpdate)
        {
            ShowAppUpdateScreen();
            return;
        }

        if (GlobalVars.isInRequiresAppUpdate)
        {
            //we are about to show an app update screen, so no need to continue
            return;
        }

        ChangeTileset("default");
        DBG.Log("[Player] Preparing Player World", DBG.LogSeverity.INFO, DBG.Category.Player);
        object gameData = GetBatchedBlobObject(data, Player.PlayerBlobType.Model);
        if (gameData == null) { //Null game data means user is new, or user has empty blob object
            if (newUser == true)
            {
                PrepareNewPlayer();
            }
            else
            {
                DBG.Log("[Player] Did not get game data from server for existing user!", DBG.LogSeverity.ERROR, DBG.Category.Server);
                WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("popup_could_not_load_game_data_title"), miscMessagesMgr.GetWithLoc("popup_could_not_load_game_data_body"), SoftReset, miscMessagesMgr.GetWithLoc("action_try_again"));
                StopEverything();
            }
        } else {
            using (new ScopeProfiler("LoadData", ProfileCategory.General, true))
            {
                pm.LoadData(gameData);
            }

            object statusPackage = GetBatchedBlobObject(data, Player.PlayerBlobType.PlayerStatusModel);
            PlayerStatusModel playerStatusModel = new PlayerStatusModel();
            playerStatusModel.playerId = player.id;
            playerStatusModel.FromSerializable(statusPackage as Dictionary<string, object>);
            psm = playerStatusModel;

            player.SetPlayerStatusModel(playerStatusModel);
            if (forceLogin == false)
            {
                if (GlobalVars.isUnderAttack)
                {
                    double now = getUnwarpedTime();
                    double elapsedSinceAttack = now - playerStatusModel.currentAttackerTime;
                    double waitTimeToUse = playerStatusModel.isActuallyUnderAttack ? ATTACK_WAIT_TIME : SHORT_ATTACK_WAIT_TIME;
                    if (elapsedSinceAttack <= waitTimeToUse)
                    {
                        GlobalVars.isWaitingForAttackToComplete = true;
                        string title = playerStatusModel.isActuallyUnderAttack
                            ? "popup_battle_under_attack_title"
                            : "popup_battle_maybe_under_attack_title";
                        string body = playerStatusModel.isActuallyUnderAttack
                            ? "popup_battle_under_attack"
                            : "popup_battle_maybe_under_attack_timer";
                        WinMgr.GetInstance().ShowConfirmPopupWithUpdate(miscMessagesMgr.GetWithLoc(title), delegate(PopupWinController controller) {
                            double timeRemaining = waitTimeToUse - (getUnwarpedTime() - playerStatusModel.currentAttackerTime);
                            if (timeRemaining > 0)
                                controller.bodyLabel.text = string.Format(miscMessagesMgr.GetWithLoc(body), UIMarkup.GetTimeString(timeRemaining, false));
                            else
                                controller.DoAndHide();
                        }, SoftReset, miscMessagesMgr.GetWithLoc("action_try_again"));
                        Analytics.GetEvent<DialogEvent>().GlobalMessage("being_scouted_message");

                        StopEverything();
                        GlobalVars.isInSoftReset = false;
                        GlobalVars.isInWorldInitialization = false;
                        GlobalVars.isLoadingPlayer = false;
                        return;
                    }
                    else
                    {
                        WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("popup_battle_maybe_under_attack_title"), miscMessagesMgr.GetWithLoc("popup_battle_maybe_under_attack"), SoftReset, miscMessagesMgr.GetWithLoc("action_try_again"));
                        Analytics.GetEvent<DialogEvent>().GlobalMessage("being_scouted_message");

                        StopEverything();
                        GlobalVars.isInSoftReset = false;
                        GlobalVars.isInWorldInitialization = false;
                        GlobalVars.isLoadingPlayer = false;

                        return;
                    }
                }
            }

            using (new ScopeProfiler("StartPlayerStatusModelHeartbeat", ProfileCategory.General, true))
            {
                player.StartPlayerStatusModelHeartbeat(playerStatusModel);
            }

            if (GlobalVars.worldWarEnabled && !worldWarMgr.GetConfig().debugMode)
            {
                worldWarMgr.StartWorldWarHeartbeat();
            }
            FTUEOnGoHome();

            using (new ScopeProfiler("AchievementMgrLoad", ProfileCategory.General, true))
            {
                AchievementMgr.instance.LoadObject(GetBatchedBlobObject(data, Player.PlayerBlobType.Achievement)); //load achievements state from server
            }

            using (new ScopeProfiler("QuestMgrLoad", ProfileCategory.General, true))
            {
                QuestMgr.instance.LoadData(GetBatchedBlobObject(data, Player.PlayerBlobType.Quest));
            }

            using (new ScopeProfiler("campaignMgrLoad", ProfileCategory.General, true))
            {
                campaignMgr.LoadObject(GetBatchedBlobObject(data, Player.PlayerBlobType.Campaign));
            }

            List<EntityController> worldObjects = new List<EntityController>();
            using (new ScopeProfiler("worldObjects", ProfileCategory.General, true))
            {
                Dictionary<string, object> objectDictData = GetBatchedBlobObject(data, "objects") as Dictionary<string, object>;
                foreach (var keyvalue in objectDictData) {
                    Dictionary<string, object> 	objectDict = null;
                    using (new ScopeProfiler("JsonReader", ProfileCategory.General, true))
                    {
                        if (keyvalue.Value is Dictionary<string, object>)
                        {
                            objectDict = keyvalue.Value as Dictionary<string, object>;
                        }
                        else
                        {
                            objectDict = Util.JsonDeserialize<Dictionary<string, object>>(keyvalue.Value as string);
                        }
                    }

                    TagEnum tag = Tag.GetTagFromString((string)objectDict["entityId"]);
                    if (tag != TagEnum.Unknown)
                    {
                        EntityController entity = GameObjectFactory.CreateEntityByConfig(tag, pm, objectDict);
                        worldObjects.Add(entity);
                    }
                    else
                    {
                        DBG.Log("[Player] Null object in blob detected", DBG.LogSeverity.WARN);
                    }
                }
            }

            if (worldObjects.Count == 0)
            {
                DBG.Log("[Player] Player has 0 world objects", DBG.LogSeverity.WARN);
            }

            InitializeNewWorld(pm, worldObjects, OnWorldInitializationComplete);

            m_server.FlushAllBatches(ServerNXMREST.BatchType.NONE);
            
            #region OnWorldInitializationComplete

            //called after initializeNewWorld is done
            void OnWorldInitializationComplete()
            {
                initializedWorld = true;
                LocalNotificationCenter.Instance.InvalidateLocalNotifications();
                RailsMgr.Instance.LoadObject();
                SendLoginStats();
                WinMgr.GetInstance().PrepareUIForInitialLogin();
                SocialNetworkMgr.instance.SoftConnect();
                if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0) //only check local notific when FTUE is finished
                {
                    if(GlobalVars.NotificationFilteringEnabled)
                    {
                        if (pm.GetTotalStat(TagEnum.STAT_CAN_ASK_FOR_LOCAL_NOTIFS) > 0)
                        {
                            int currentDays = (int)(getTime() * 0.0000115740740741f);

                            if (pm.GetTotalStat(TagEnum.STAT_REGISTER_FOR_LOCAL_NOTIFS) < 1)
                            {
                                AskForNotificationPermission();

                                pm.SimAdd(TagEnum.STAT_REGISTER_FOR_LOCAL_NOTIFS, 1); //so we will not ask this again until after STAT_LOCAL_NOTIF_ASK_TIME_DAYS
                                pm.SimAdd(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS, currentDays - pm.GetTotalStat(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS)); //this is the day it was asked
                                SavePlayerModel();
                            }
                            else if(pm.GetTotalStat(TagEnum.STAT_REGISTER_FOR_LOCAL_NOTIFS) == 1 && (pm.GetTotalStat(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS) + GlobalVars.NotificationPromptFirstRescheduleDays <= currentDays) )
                            {
                                AskForNotificationPermission();

                                pm.SimAdd(TagEnum.STAT_REGISTER_FOR_LOCAL_NOTIFS, 1); //so we will not ask this again until after STAT_LOCAL_NOTIF_ASK_TIME_DAYS
                                pm.SimAdd(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS, currentDays - pm.GetTotalStat(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS)); //this is the day it was asked
                                SavePlayerModel();
                            }
                        }
                        else
                        {
                            NativeServices.RegisterLocalNotifications();
                        }
                    }
                    else
                    {
                        NativeServices.RegisterLocalNotifications();
                    }
                    
                    if (IOUtil.ReadIntValueFromLocalProfile("push_notif", 0) == 0)
                    {
                        NativeServices.RegisterRemoteNotifications();
                        IOUtil.WriteIntValueToLocalProfile("push_notif", 1);
                    }

                    EnsureIndustrialBlessing();

                    DoAdvisorFtue();

                    DoCommandPostFtue();
                }

                DoMapEditResumeCheck();

                SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
            }
            #endregion
        }
    }
    private void AskForNotificationPermission()
    {
        string title = GetInstance().miscMessagesMgr.GetWithLoc("notif_popup_title");
        string body = GetInstance().miscMessagesMgr.GetWithLoc("notif_popup_body");
        string buttonOk = GetInstance().miscMessagesMgr.GetWithLoc("notif_popup_ok");
        string buttonCancel = GetInstance().miscMessagesMgr.GetWithLoc("notif_popup_cancel");

        WinMgr.GetInstance().ShowGenericPopup(title, body, delegate ()
        {
            NativeServices.RegisterLocalNotifications();
        }, buttonOk, delegate () { }, buttonCancel);
    }
    public void EnsureIndustrialBlessing()
    {
        if (GlobalVars.BlessingEventActive)
        {
            bool playerLacksBlessing = (GetInstance().pm.GetTotalStat(TagEnum.STAT_INDUSTRIAL_BLESSING) == 0);

            if (GetInstance().pm.GetAge() >= 3 && playerLacksBlessing)
            {
                GetInstance().pm.SimAdd(TagEnum.STAT_INDUSTRIAL_BLESSING, 1);

                EntityController entity = GameObjectFactory.CreateEntityByConfig(TagEnum.boost_industrial, GetInstance().pm);
                Vector3 newPosition;
                Util.FindCanPlaceSpot(entity, out newPosition, Vector3.zero);

                entity.ForcePosition(newPosition);
                entity.isobody.MarkPositionSafeForPersistence();
                GetInstance().AddToSimulation(entity);
                GetInstance().InsertEntity(entity);
                entity.ReadyFTUE();

                GetInstance().SavePlayerModel();
            }
        }
    }

    public void DoCommandPostFtue()
    {
        if (GlobalVars.CommandPostFtueEnabled)
        {
            EntityController commandPost = GetInstance().tagQuery.GetOne(TagEnum.command_post);
            if (commandPost != null && commandPost.HasWorldWarLoot() && RailsMgr.Instance.RailId == null)
            {
                if (pm.GetTotalStat(TagEnum.STAT_FTUE_WORLD_WAR_COMMAND_POST_LOOT) < 1)
                {
                    RailsMgr.Instance.Go("command_post_war_loot", true);
                    pm.SimAdd(TagEnum.STAT_FTUE_WORLD_WAR_COMMAND_POST_LOOT, 1);
                    GetInstance().SavePlayerModel();
                }
                else if (pm.GetTotalStat(TagEnum.STAT_FTUE_WORLD_WAR_COMMAND_POST_LOOT_RUBIES) < 1 &&
                    pm.GetTotalStat(TagEnum.STAT_FTUE_WORLD_WAR_BATTLE_DAY_RUBIES_ONLY) >= 1 &&
                    commandPost.HasRubies() && GlobalVars.EnableAllianceCurrency)
                {
                    RailsMgr.Instance.Go("command_post_war_loot_rubies", true);
                    pm.SimAdd(TagEnum.STAT_FTUE_WORLD_WAR_COMMAND_POST_LOOT_RUBIES, 1);
                    GetInstance().SavePlayerModel();
                }
            }
        }
    }

    public void DoAdvisorFtue()
    {
        if (GlobalVars.AdvisorEnabled && pm.GetTotalStat(TagEnum.STAT_FTUE_ADVISOR) < 1 && !WinMgr.GetInstance().IsPromoWinActive() &&
            RailsMgr.Instance.RailId == null)
        {
            RailsMgr.Instance.Go("advisor", true);
            pm.SimAdd(TagEnum.STAT_FTUE_ADVISOR, 1);
            GetInstance().SavePlayerModel();
        }
    }

    public void EnsureStarterHouse()
    {
        if (pm.GetTotalStat(TagEnum.STAT_STARTER_PACK_PURCHASED) == 1)
        {
            ReadOnlyCollection<EntityController> starterHouses = tagQuery.Get(TagEnum.starter_house);

            if (starterHouses.Count == 0)
            {
                EntityController entity = GameObjectFactory.CreateEntityByConfig(TagEnum.starter_house, pm);
                Vector3 newPosition;
                Util.FindCanPlaceSpot(entity, out newPosition, Util.GetCameraIsoPosition());

                entity.ForcePosition(newPosition);
                GetInstance().InsertEntity(entity);
                entity.OnCompletePurchase(false, 0, true, 0, false, true);
                GlobalMessage.Add(string.Format(GetInstance().miscMessagesMgr.GetWithLoc("purchasedresource_building"), entity.GetDisplayName()));
                SaveWorld();
            }
        }

        if (pm.GetTotalStat(TagEnum.STAT_ATOMIC_HOUSE_PURCHASED) == 1)
        {
            ReadOnlyCollection<EntityController> starterHouses = tagQuery.Get(TagEnum.starter_house2);

            if (starterHouses.Count == 0)
            {
                EntityController entity = GameObjectFactory.CreateEntityByConfig(TagEnum.starter_house2, pm);
                Vector3 newPosition;
                Util.FindCanPlaceSpot(entity, out newPosition, Util.GetCameraIsoPosition());

                entity.ForcePosition(newPosition);
                GetInstance().InsertEntity(entity);
                entity.OnCompletePurchase(false, 0, true, 0, false, true);
                GlobalMessage.Add(string.Format(GetInstance().miscMessagesMgr.GetWithLoc("purchasedresource_building"), entity.GetDisplayName()));
                SaveWorld();
            }
        }
    }

    #endregion
}
