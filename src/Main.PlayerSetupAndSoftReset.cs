/*
 * Keeps the player's saved state and the running world in step across special-deal grants, loads
 * from map files, new-player and dev-age setup, app pause and resume, and soft resets.
 * EnsurePurchases compares player stats with a deal package, grants what is missing, then saves.
 * File loads read JSON, load the player model, reset the world, load achievements, quests and
 * campaign, then deserialize entities and initialize the world before a completion callback runs.
 * On pause, queued persistence is flushed to the server. On resume, either input and heartbeats
 * come back, or SoftReset checks connectivity, saves a replay, returns home if needed and raises
 * the restart flags. Shared GlobalVars flags such as isResetting, isWorldFinishedPopulating and
 * isInSoftReset decide which of these paths may run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zlib;
using Holoville.HOTween;

public partial class Main : MonoBehaviour
{
	/// <summary>
	/// Grants the contents of each special deal whose kill stat total is exactly 1, topping package
	/// stats up to their targets. It runs only at a peaceful home, with the world populated,
	/// persistence allowed, no reset in progress and the player model loaded. When those checks
	/// pass, pending purchase objects are cleared at the end.
	/// </summary>
	public void EnsurePurchases()
	{
		if (!IsAtPeacefulHome() ||
			!GlobalVars.isWorldFinishedPopulating || !ShouldPersist(false) ||
			GlobalVars.isResetting || !pm.HasBeenLoaded())
		{
			return;
		}

		foreach(SpecialDealConfig specialDealConfig in gameConfig.specialDeals)
		{
			// Any other total, including 0 or 2, skips this deal entirely.
			if(pm.GetTotalStat(specialDealConfig.killStat) != 1)
                continue;

			SpecialDealHelperConfig packageDealConfig = EntityConfig.Get(specialDealConfig.packageKey).specialDealHelperConfig;

			// Records whether anything was granted. Troops, spells, the ftue rail, the save and
			// the message below only happen when it is true.
			bool reprepsist = false;

			foreach (KeyValuePair<TagEnum, FuzzedInt> stat in packageDealConfig.stats)
			{
				int currentStat = pm.GetTotalStat(stat.Key);
				// The target minus the current value, e.g. a target of 5 with a current value of 3
				// gives 2 grants. Zero or a negative value means the target is met and nothing is
				// done for this stat.
				int difference = stat.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients) - currentStat;

				if (difference > 0)
				{
					reprepsist = true;

					string sStat = Tag.GetStringFromTag(stat.Key);

					EntityController armory = m_instance.tagQuery.GetOne(TagEnum.armory);

					// A "_level" stat is a troop level. The suffix is stripped to get the troop
					// tag, and each missing level goes through UpgradeTroopLevel so that XP
					// follows, instead of adding to the stat directly.
					if (sStat.Contains("_level"))
					{
						TagEnum baseTag = Tag.GetTagFromString(sStat.Replace("_level", string.Empty));

						//check and see if we're already researching the troop.
						if (armory != null && armory.IsItemBeingResearched(baseTag))
						{
							// Finishing an in-flight armory research counts as one missing level.
							// With a difference of 2, one research completes and the loop upgrades
							// once; with a difference of 1, the loop does not run.
							armory.CompleteResearch(true);
							difference--;
						}

						for (int i = 0; i < difference; i++)
						{
							pm.UpgradeTroopLevel(baseTag);
							// XP is looked up at the level just reached, so each pass awards the
							// XP for that new level.
							int xpFromResearch = TroopConfig.GetUpgradeXP(baseTag, pm.GetTroopLevel(baseTag), pm.GetNation());
							if (xpFromResearch > 0)
							{
								pm.SimAdd(TagEnum.XP, xpFromResearch);

								if (armory != null)
								{
									string xp_txt = xpFromResearch + UIMarkup.xpIcon;
									armory.AddBubbleText(xp_txt);
								}
							}
						}
						// The reported quantity is the package target, not the number of levels
						// actually granted.
						Analytics.Platform.SpendEvent("buy", "troop_upgrade", "special_deal", TagEnum.CASH, 0, baseTag.ToString(), stat.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients), 1, 0, 0);
					}
					else if (sStat.Contains("_unlocked"))
					{
						TagEnum baseTag = Tag.GetTagFromString(sStat.Replace("_unlocked", string.Empty));

						// If the troop is being researched, finishing that research takes the
						// place of the direct unlock, and this branch adds no XP.
						if (armory != null && armory.IsItemBeingResearched(baseTag))
						{
							armory.CompleteResearch(true);
						}
						else
						{
							pm.UnlockTroop(baseTag);
							int xpFromResearch = TroopConfig.GetUpgradeXP(baseTag, pm.GetTroopLevel(baseTag), pm.GetNation());
							if (xpFromResearch > 0)
							{
								pm.SimAdd(TagEnum.XP, xpFromResearch);

								if (armory != null)
								{
									string xp_txt = xpFromResearch + UIMarkup.xpIcon;
									armory.AddBubbleText(xp_txt);
								}
							}
						}
						Analytics.Platform.SpendEvent("buy", "troop_upgrade", "special_deal", TagEnum.CASH, 0, baseTag.ToString(), stat.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients), 1, 0, 0);
					}
					else
					{
						// Any other stat is a plain amount and is raised by exactly the missing
						// difference.
						pm.SimAdd(stat.Key, difference);
					}
				}
			}

			//tech
			if (packageDealConfig.techs.Count > 0)
			{
				// Techs need a library entity. Without one they are skipped and do not set
				// reprepsist.
				EntityController lib = tagQuery.GetOne(TagEnum.library);
				if (lib != null)
				{
					bool doUpdate = false;
					foreach (string techName in packageDealConfig.techs)
					{
						TechConfig techConfig = gameConfig.techs[techName];
						if (!lib.HasResearchedTech(techConfig))
						{
							reprepsist = true;
							doUpdate = true;
							// Only techs not yet researched are completed instantly. The library
							// entity is updated once after the loop, and only if at least one tech
							// was researched.
							lib.InstantResearch(techConfig);
							Analytics.Platform.SpendEvent("buy", "tech_track", "special_deal", TagEnum.CASH, 0, techName.ToString(), 1, 1, 0, 0);
						}
					}

					if (doUpdate)
					{
						UpdateEntity(lib, null);
					}
				}
			}

			// Troops and spells are not compared with what the player already has. The full
			// package amounts are granted whenever any stat or tech was granted.
			if (reprepsist)
			{
				//have to upgrade with this method so the troop mgr is aware of differences
				if (packageDealConfig.troops.Count > 0)
				{
					EntityController b = m_instance.tagQuery.GetOne(TagEnum.barracks);
					EntityController spawn = tagQuery.GetOne(TagEnum.emissary_spawn_point);
					foreach (KeyValuePair<TagEnum, FuzzedInt> troop in packageDealConfig.troops)
					{
						// The loop bound calls Get again on every check, passing the shared
						// specialDealCoefficients by ref.
						for (int i = 0; i < troop.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients); i++)
						{
							// Each troop is added to the simulation through the barracks and moves
							// from the emissary spawn point.
							Util.AddTroopToSimulation(b, troop.Key, TroopCampHelper.MethodToFormation.MOVE, true, spawn);
						}
						Analytics.Platform.SpendEvent("buy", "troop", "special_deal", TagEnum.CASH, 0, troop.Key.ToString(), 1, troop.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients), 0, 0);
					}
					// The barracks is updated once, after every troop type has been added.
					UpdateEntity(b);
				}

				//add some spells to inventory
				if (packageDealConfig.spells.Count > 0)
				{
					foreach (KeyValuePair<TagEnum, FuzzedInt> spell in packageDealConfig.spells)
					{
						for (int i = 0; i < spell.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients); i++)
						{
							GetInstance().pm.AddToSpellInventory(spell.Key);
						}
						Analytics.Platform.SpendEvent("buy", "spells", "special_deal", TagEnum.CASH, 0, spell.Key.ToString(), 1, spell.Value.Get(ref SpecialDealHelperConfig.specialDealCoefficients), 0, 0);
					}
				}

				if (!string.IsNullOrEmpty(packageDealConfig.ftue))
				{
					RailsMgr.Instance.Go(packageDealConfig.ftue, true);
				}

				// The save needs the world to still be populated at this point.
				if(GlobalVars.isWorldFinishedPopulating)
					SavePlayerState();

				GlobalMessage.Add(specialDealConfig.GetMessage());
			}
		}

		// Runs after every deal has been checked, whether or not any were granted.
		SpecialDealMgr.instance.ClearPendingPurchaseObjects();
	}

	/// <summary>
	/// Returns a C# object from a possibly null data structure
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="type">Type.</param>
	private object GetBatchedBlobObject(Dictionary<string, object> data, string type)
	{
		// Null data, a missing key or a null value each return null instead of throwing. Otherwise
		// the value is cast to string and parsed as JSON.
		if (data == null || !data.ContainsKey(type)) return null;

		object serializedObject = data[type];
		if (serializedObject == null) return null;

		return Util.JsonDeserialize<object>((string)serializedObject);
	}

	private object GetBatchedBlobObject(Dictionary<string, object> data, Player.PlayerBlobType type)
	{
		// Maps the blob type to its server key string and reuses the string overload.
		return GetBatchedBlobObject(data, ServerDataTransferNXMREST.BlobTypeToServerString(type));
	}

	public void StartSequence(ISequence sequence)
	{
		// The sequence is stored as current before Start runs, so it is already current while it
		// starts.
		m_currentSequence = sequence;
		sequence.Start();
	}

	public void LoadEntireGameStateByFile(string fileName)
	{
		GlobalVars.isLoadingFromFile = true;
		// isLoadingFromFile stays true until the completion callback clears it, which covers the
		// whole asynchronous load.
		LoadEntireGameStateByFile(fileName, false, () => { GlobalVars.isLoadingFromFile = false; });
	}

	public void LoadEntireGameStateByFile(string fileName, bool reassignAllUniqueIds, string path = "")
	{
		GlobalVars.isLoadingFromFile = true;
		// Same flag handling as the one-argument overload, with an optional path and an optional
		// unique-id reassignment.
		LoadEntireGameStateByFile(fileName, reassignAllUniqueIds, () => { GlobalVars.isLoadingFromFile = false; }, path );
	}

	/// <summary>
	/// Order matters: player data first, then the world reset, achievements, quests after a Reset,
	/// and campaign, then entity deserialization. OnComplete runs only after InitializeNewWorld
	/// finishes. "player" is optional, but the other keys are read with the indexer, so a missing
	/// one throws KeyNotFoundException.
	/// </summary>
	public void LoadEntireGameStateByFile(string fileName, bool reassignAllUniqueIds, System.Action OnComplete, string path = "")
	{
		string loadedData = Util.loadFromFile( fileName, path );
		
		Dictionary<string,object> gameState = Util.JsonDeserialize<object>(loadedData) as Dictionary<string, object>;
		
		//load the player
		if (gameState.ContainsKey("player"))
		{
			pm.LoadData(gameState["player"]);
		}
		
		//create the entities
		ResetForNewWorldLoad();

		//loads achievements
		AchievementMgr.instance.LoadObject(gameState["achievements"]);

		//resets and loads quests
		QuestMgr.instance.Reset();
		QuestMgr.instance.LoadData(gameState["QuestMgr"]);

		m_instance.campaignMgr.LoadObject(gameState["campaign"]);

		//create init queue for deserializing with viewport delay
		DeserializeEntityJSONObjects(pm, gameState["entities"] as object[], entities => 
		{
			// Each entity gets a fresh id from the player model. PrepareNewPlayer uses this when
			// it builds a new player from the starting map.
			if( reassignAllUniqueIds )
			{
				foreach (EntityController entity in entities)
				{
					entity.uniqueId = pm.GetNewUniqueId();
				}
			}

			InitializeNewWorld(pm, entities, () =>
				{
					OnComplete();
				});
		});
	}
	
	/// <summary>
	/// Loads only a world: it resets first, then loads player data and entities, with an empty
	/// completion callback. Achievements, quests and campaign are not touched, and "player" must be
	/// present.
	/// </summary>
	public void LoadJustWorldByFile(PlayerModel pm, string mapName)
	{
		//create the entities
		ResetForNewWorldLoad();
		string loadedData = Util.loadFromFile(mapName, string.Empty);
		Dictionary<string,object> gameState = Util.JsonDeserialize<object>(loadedData) as Dictionary<string, object>;
		
		pm.LoadData(gameState["player"]);

		//create init queue for deserializing with viewport delay
		DeserializeEntityJSONObjects(pm, gameState["entities"] as object[], entities => 
		{
			InitializeNewWorld(pm, entities, () => { });
		});
	}
	
	public void LoginAsNewPlayer(bool shouldEnterFTUE = true)
	{
		// Switches to the default local profile, sets userId to -1 and turns off the dev starting
		// map before reloading. shouldEnterFTUE is not read here.
		IOUtil.CreateOrLoadLocalProfile("default");
		userId = -1;
		loadDevStartingMap = false;
		ForceReload();
	}
	
	/// <summary>
	/// Sets up a brand-new player once the status-model reset replies. It starts the heartbeats,
	/// leaves god mode, resets the player model, then loads startingmap with fresh unique ids and
	/// finishes setup in the load callback.
	/// </summary>
	private void PrepareNewPlayer()
	{
		Analytics.Platform.UidAssignedEvent();

		bool skipFtue = false;
		
		string mapname = "startingmap";

		DBG.Log("Logging in as new player", DBG.LogSeverity.INFO);
		
		PlayerStatusQuery.FreshReset(player.id, delegate(PlayerStatusModel psm)
		   	{
				player.SetPlayerStatusModel(psm);
				player.StartPlayerStatusModelHeartbeat(psm);
				if (GlobalVars.worldWarEnabled && !worldWarMgr.GetConfig().debugMode)
				{
					worldWarMgr.StartWorldWarHeartbeat();
				}

				if (godMode)
				{
					ToggleGodMode(); //can't be in godmode on a new player
				}
			
				newPlayer = true;
				pm.PlayerModelReset();
				LoadEntireGameStateByFile(mapname, true, () =>
				{	
					// Forces gems to exactly STARTING_GEMS whatever the map file held. With a
					// target of 50, a file value of 40 adds 10 and a file value of 60 subtracts
					// 10.
					int extraGems = GlobalVars.STARTING_GEMS - pm.GetTotalStat(TagEnum.GEMS);
					if(extraGems > 0)
						pm.SimAdd(TagEnum.GEMS, extraGems);
					else if(extraGems < 0)
						pm.SimSubtract(TagEnum.GEMS, -extraGems);

					
					pm.InitStartTime();
						
					// With skipFtue false, the login_reset rail starts and the model is saved
					// before quests start.
					if(!skipFtue)
					{
						RailsMgr.Instance.Go("login_reset", true);
						
						GetInstance().SavePlayerModel();
					}
						
					QuestMgr.instance.Start();
						
					m_instance.campaignMgr.ResetCampaigns();
					
					if(!skipFtue)
					{
						FTUEOnGoHome();
					}

					// Login analytics record this path as an install.
					Analytics.GetEvent<LoginEvent>().LoginType("install");
					SendLoginStats();
					SendNewPlayerStats();

					SocialNetworkMgr.instance.SoftConnect();
				});
			});
	}

	private void FTUEOnGoHome()
	{
		RailsMgr.Instance.OnPlayerWentHome();
	}
	
	/// <summary>
	/// Reloads on the default profile the same way as LoginAsNewPlayer, then keeps the requested
	/// age and nation in fields once the reload has been started.
	/// </summary>
	public void LoginAtSpecificAge(int specificAge, string nationName)
	{
		IOUtil.CreateOrLoadLocalProfile("default");
		userId = -1;
		loadDevStartingMap = false;
		ForceReload();
		
		this.m_specificAge = specificAge;
		this.m_specificNation = nationName;
	}
	
	/// <summary>
	/// Builds a dev player at a chosen age. It resets the status and player model and stores AGE
	/// one above the request, then loads the matching dev map with fresh ids and sets the nation
	/// and campaign.
	/// </summary>
	private void PreparePlayerAtSpecificAge(int specificAge, string nationName)
	{
		//reset player status
		PlayerStatusQuery.Reset(player.id);

		RailsMgr.Instance.persistenceEnabledThisStep = true; 	//dev login shortcuts want to save this initially
		if (godMode)
		{
			ToggleGodMode();
		}
		
		newPlayer = true;
		pm.PlayerModelReset();

		//will get incremented in ProcessAgeUp
		pm.attribs.attribs["AGE"] = (specificAge+1).ToString();
		
		// Shared completion step for every dev map: start time, quest start, campaign reset and a
		// save of the player model.
		Action performBeginningOfAgeLogic = () =>
		{
			pm.InitStartTime();
			QuestMgr.instance.Start();
			
			m_instance.campaignMgr.ResetCampaigns();
			
			m_instance.SavePlayerModel();	
		};
		
		// Age 1 uses the stone campaign, and ages 2 to 9 all use bronze. Ages 7, 8 and 9 share the
		// enlightenment map.
		switch(specificAge)
		{
			case 1:
				LoadEntireGameStateByFile("devStoneAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("stone");		
				break;		
			case 2:
				LoadEntireGameStateByFile("devBronzeAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			case 3:
				LoadEntireGameStateByFile("devIronAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			case 4:
				LoadEntireGameStateByFile("devClassicalAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			case 5:
				LoadEntireGameStateByFile("devMedievalAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			case 6:
				LoadEntireGameStateByFile("devGunpowderAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			case 7:
			case 8:
			case 9:
				LoadEntireGameStateByFile("devEnlightenmentAgeMap", true, performBeginningOfAgeLogic, "");
				this.pm.SetNation(Tag.GetTagFromString(nationName), true);
				SetCampaign("bronze");		
				break;
			default:
				// The one-argument overload keeps the map's unique ids, skips
				// performBeginningOfAgeLogic and sets no nation or campaign.
				LoadEntireGameStateByFile("startingmap");
				break;
			
		}	
	}
	
	public CameraHelper GetCameraInputHandler() { return inputHandler.GetCameraHelper(); }

	/// <summary>
	/// Always returns m_inputArbitrator. The private setter ignores any assigned value.
	/// </summary>
	public GameInputArbitrator GameInput
	{
		get 
		{
	
			return m_inputArbitrator;
		}

		private set{}
	}

	///Expects a Unity space (ie Vector3(0,0,0) is in the center of the world)
	public bool CheckWorldCode(Vector3 pos, World.GridCode codeToCheckFor)
	{
		// Adds worldOffset to get grid indices and truncates them with int casts. With an offset
		// of (50, 50), position (3.7, -2.2) reads cell (53, 47). The result is true if any bit of
		// codeToCheckFor is set in that cell's code.
		int code = m_world.GetCodes((int)(pos.x + worldOffset.x), (int)(pos.y + worldOffset.y));
		return (code & (int)codeToCheckFor) > 0;
	}

	//load into the game from scratch (non-destructive, parallel though)
	public void ForceReload()
	{
		// The normal path stops coroutines, raises the restart and resetting flags, and resets
		// quest updates, rails, the deal and the soft-reset flags. After a debug interrupt, it
		// only reloads the user's profile when userId is set, then clears the interrupt.
		if(!hasBeenDebugInterrupted)
		{
			StopEverything();
			m_restartFlag = true;
			GlobalVars.isResetting = true;

			QuestMgr.instance.StartUpdates();
			RailsMgr.Instance.Reset();
			SpecialDealMgr.instance.ResetDeal();
			ResetSoftResetBools();

		}
		else
		{
			if(userId != -1)
			{
				IOUtil.CreateOrLoadLocalProfile(userId.ToString());
			}
			hasBeenDebugInterrupted = false;
		}
	  
		// Hashes and the multipop drawer flag are reset on both paths.
		GlobalVars.EventSystemHash = "0"; 
		GlobalVars.AgeUpDealHash = "0";
		GlobalVars.ResetPopupHashes();

		GlobalVars.HasOpenedMultipopDrawer = false;
	}
	
	
	public void TimeWarp(double time)
	{
		// Warps add up, so two warps of 60 give a timeOffset of 120. The player model also records
		// each warp.
		timeOffset += time;
		
		// NEW:  Time Warp becomes a "Wall clock" substitution for server time.
		pm.UpdateTimeWarpTime(time);
	}
	
	public void ResetTimeWarp()
	{
		// Only the player model's warp time is reset; timeOffset keeps its total.
		pm.ResetWarpTime();
	}

	private void InstantiateUIWin(ref GameObject window)
	{
		// Instantiate names the copy with a "(Clone)" suffix, so the prefab name is kept and
		// restored. The prefab is deactivated first, so the copy also starts inactive.
		string winName = window.name;

		window.SetActive(false);
		window = Instantiate(window);
		Util.Parent(window, WinMgr.GetInstance().UIRoot);
		window.name = winName;
	}
	
	/// <summary>
	/// Sends queued entity updates as one batch, then the player model blob and the campaign data
	/// when their flags are set. The two blob saves wait until the world is populated; until then
	/// their flags stay set for a later flush.
	/// </summary>
	public void FlushPersistenceQueues()
	{
		using(ScopeProfiler sp = new ScopeProfiler("FlushPersistenceQueues", ProfileCategory.General))
		{
	
			if (m_updateEntityQueue.Count > 0)
			{
				using(ScopeProfiler sp2 = new ScopeProfiler("UpdatePlayerObjects", ProfileCategory.General))
				{
					DBG.Log("Persisting " + m_updateEntityQueue.Count + " queued objects");
				
					//Copy all queued up entities, these will be sent in an update to the server
					List<EntityController> entityCopy = new List<EntityController>(m_updateEntityQueue);

					//Assume all entities belong to the same player, so use that players id, otherwise this will default to "-2147483648-2147483648"
					PlayerID playerID = new PlayerID();
					// The whole batch is sent under the first entity's player id.
					playerID = entityCopy[0].pm.id;

					m_server.UpdateGameObjectsOfPlayer(playerID, entityCopy);
				
					m_updateEntityQueue.Clear();
				}
			}
		
			if (m_savePlayerModelFlag && GlobalVars.isWorldFinishedPopulating)
			{
				using (ScopeProfiler sp3 = new ScopeProfiler("UpdatePlayerBlob", ProfileCategory.General))
				{
					// Always save the cloud chunk - client values are authoritative
					m_server.UpdatePlayerBlob(player.id, Player.PlayerBlobType.Model, pm.GetSaveData(true, false), delegate
					{ });

					// The cloud chunk is cleared and the flag dropped right after the request is
					// issued; the callback is empty.
					pm.ClearCloudChunk();
					m_savePlayerModelFlag = false;
				}
			}

			if (m_saveCampaignDataFlag && GlobalVars.isWorldFinishedPopulating)
			{
				using (ScopeProfiler sp4 = new ScopeProfiler("UpdatePlayerCampaignBlob", ProfileCategory.General))
				{
					DBG.Log("Persisting campaign data");
					m_server.UpdatePlayerCampaignBlob(GetInstance().pm.id, delegate
					{ });

					m_saveCampaignDataFlag = false;
				}
			}
	
		}
	}

	/// <summary>
	/// Saves the given model's blob right away, without the flag or the world-populated check that
	/// FlushPersistenceQueues uses.
	/// </summary>
	public void SavePlayerModel(PlayerModel model)
	{
		using(ScopeProfiler sp = new ScopeProfiler("Main.SavePlayerModel", ProfileCategory.General))
		{
			DBG.Log("Persisting specific player model: " + model.GetPlayerID().id);
			m_server.UpdatePlayerBlob(model.GetPlayerID(), Player.PlayerBlobType.Model, model.GetSaveData(true, false), delegate { });
			model.ClearCloudChunk();
		}
	}
	
	public void DebugSavePlayerState()
	{
		m_debugSavePlayerState = true;
	}
	
	public void ToggleGodMode()
	{
		godMode = !godMode;
	}
	
	/// <summary>
	/// Unity calls this on quit. It saves map editor work, stops battles, terminates bundles and
	/// promos, flushes analytics and closes ads. It schedules local notifications only while the
	/// simulation runs, and closes localization, core and the server last.
	/// </summary>
	private void OnApplicationQuit()
	{
		HelpShiftController.onApplicationQuit();
		DoMapEditorOnCloseRoutine();

		if( battleMgr != null ) 
		{
			battleMgr.Shutdown(); 
		}
		
		//unload local asset bundles that aren't being used because of OnDemand setting
		BundleMgr.Terminate();
		PromoSplashManager.Terminate();
		
		Analytics.Platform.Flush();

		AdMgr.Close();
		
		if (IsSimulationRunning())
		{
			LocalNotificationCenter.Instance.ScheduleLocalNotifications();
		}
		
		LocMgr.instance.Close();
		m_inputArbitrator.EnableCameraDampening();
		CoreClose();
		m_server.Close();
	}

	/// <summary>
	/// Unsaved map edits are written as a profile flag plus a JSON file. In editor mode, moved
	/// buildings are then always reset and the editor cancelled, whether or not anything was saved.
	/// </summary>
	private void DoMapEditorOnCloseRoutine()
	{
		//let it save if they closed the game with unsaved modifications (c'mon)
		if(GlobalVars.inMapEditorMode)
		{
			MapEditorWinController mapEditor = WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>();
			if(mapEditor.HasModifiedMap() && !mapEditor.IsInLayoutSelection())
			{
				MapEditorData data = mapEditor.GetSaveObject();
				IOUtil.WriteIntValueToLocalProfile(GlobalVars.MAP_EDIT_KEY, 1);
				IOUtil.WriteTextFile(IOUtil.GetLocalFilePath(GlobalVars.MAP_EDIT_KEY, GlobalVars.MAP_EDIT_KEY), Util.JsonSerialize(data, 25));
			}

			//reset on any application pause, basically
			WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>().ResetMovedBuildings();
			WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>().Cancel();
		}
	}

	/// <summary>
	/// Saves the same way as the close routine but leaves the editor state alone, so editing can
	/// continue after resume.
	/// </summary>
	private void DoMapEditorOnSleepRoutine()
	{
		//let it save if they clicked away off the game with unsaved modifications (c'mon)
		if(GlobalVars.inMapEditorMode)
		{
			MapEditorWinController mapEditor = WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>();
			if(mapEditor.HasModifiedMap() && !mapEditor.IsInLayoutSelection())
			{
				MapEditorData data = mapEditor.GetSaveObject();
				IOUtil.WriteIntValueToLocalProfile(GlobalVars.MAP_EDIT_KEY, 1);
				IOUtil.WriteTextFile(IOUtil.GetLocalFilePath(GlobalVars.MAP_EDIT_KEY, GlobalVars.MAP_EDIT_KEY), Util.JsonSerialize(data, 25));
			}
		}
	}

	private void ResetUI()
	{
		// This also saves and cancels an open map editor before the windows are force closed.
		DoMapEditorOnCloseRoutine();
		WinMgr.GetInstance().CloseUIs(true, true); //forceclose = force close rails windows
		WinMgr.GetInstance().HideSavingAnimation();
		inputHandler.DoUnselect(false);
	}
	
	public void OnApplicationPause(bool isPause)
	{
		// Does nothing until simulation init completes. During world setup, pauses are ignored and
		// a resume is only remembered in m_triggerApplicationResumeLogic.
		if (!initSimulationComplete)
		{
			return;
		}

		if (GlobalVars.isInWorldInitialization || !GlobalVars.isWorldFinishedPopulating)
		{
			if (!isPause)
			{
				m_triggerApplicationResumeLogic = true;
			}
			return;
		}
		AdMgr.Pause(isPause);

		if (isPause)
		{
			// The clamped response time is only used in the log line.
			double response_time = Util.Clamp( GetInstance().GetServer().GetLastResponseTimeMilliseconds() , 500.0 );
			DBG.Log("APP PAUSE\" response_time=\"" + response_time.ToString(), DBG.LogSeverity.WARN, DBG.Category.Server);
			// Recorded so that resume can measure how long the app was away.
			m_pauseStartTime = GetLocalTime();
			DoMapEditorOnSleepRoutine();
			if (IsSimulationRunning())
			{
				LocalNotificationCenter.Instance.ScheduleLocalNotifications();
			}
			
			Analytics.Platform.Flush();

			// Coroutines are stopped before the flushes below.
			StopEverything();
			WinMgr.GetInstance().CancelAllCoroutineInit();

			if (!RailsMgr.Instance.IsEnabled())
			{
				// GameInput does own processing around UIs.
				GetInstance().GameInput.OnOpenWindow();
			}

			// Entity updates, blobs, queued simulation additions and all server batches are pushed
			// out before suspension.
			FlushPersistenceQueues();
			ProcessAddToSimulationQueue(() => { }, false);
			m_server.FlushAllBatches(ServerNXMREST.BatchType.NONE);
			 	
			// Blocks the main thread for about 250 ms (50 × 5 ms) after the flush.
			for (int i = 0; i < 50; ++i)
			{
				System.Threading.Thread.Sleep(5);
			}				
			
			if (GlobalVars.isPossiblyIdle)
			{
				NativeAlertManager.Instance.DismissDialogue();
			}
		}
		else
		{
			OnApplicationResume();
		}
	}
	
	private void OnApplicationResume()
	{
		DBG.Log("APP AWAKE", DBG.LogSeverity.WARN, DBG.Category.Server);

		GlobalVars.isWakingUp = true;
		GlobalVars.lastInputTime = GetLocalTime();
		// If no pause start was recorded, it is set to now, so the time away reads as zero.
		if (m_pauseStartTime == 0.0d)
		{
			m_pauseStartTime = GetLocalTime();
		}
		
		if (WinMgr.GetInstance().HasAcheiveGoalsWinBeenOpen())
		{
			WinMgr.GetInstance().achieveGoalsWin.questWin.AllowClose();
		}

		if (m_purchaseMgr != null && initPurchasingComplete)
		{
			m_purchaseMgr.OnApplicationResume();
		}

		AdMgr.InVideoAd = false;
		
		// Without SoftResetOnResume, the game always resumes in place with no time checks.
		if (!SoftResetOnResume)
		{
			GlobalVars.isWakingUp = false;
			LocalNotificationCenter.Instance.InvalidateLocalNotifications();
			RestartChat();
			GetInstance().GameInput.EnableInput();
		}
		else
		{
			// A soft reset is forced when the time away exceeds PauseTimeForReset or the server
			// sync delta exceeds TIME_BEHIND_FOR_ERROR. If no soft reset was already running, time
			// cheating is flagged as well.
			bool bFarInFuture = Math.Abs(GetLocalTime() - m_pauseStartTime) > GlobalVars.PauseTimeForReset;
			bool bNeedForceSync = GetServer().GetSyncDelta() > GlobalVars.TIME_BEHIND_FOR_ERROR;
			
			if (bFarInFuture || bNeedForceSync)
			{
				if (!GlobalVars.isInSoftReset)
				{
					timeCheatingDetected = true;
				}

				SoftReset();
			}
			else if (GlobalVars.SoftResetImmediately || GlobalVars.isPossiblyIdle || GlobalVars.isPossiblyAFK)
			{
				// Immediate-reset requests and idle or AFK states also soft reset, without the
				// time-cheating flag.
				SoftReset();
			}
			else
			{
				GlobalVars.isWakingUp = false;
				LocalNotificationCenter.Instance.InvalidateLocalNotifications();
				RestartChat();
				GetInstance().GameInput.EnableInput();
				
				// Heartbeats restart only when both the player and its status model exist.
				if (player != null && psm != null)
				{
					player.StartPlayerStatusModelHeartbeat(psm);
					if (GlobalVars.worldWarEnabled && !worldWarMgr.GetConfig().debugMode)
					{
						worldWarMgr.StartWorldWarHeartbeat();
					}
				}
				
				// if not finding new match
				// if not in attack
				// if world is built
				if (!GlobalVars.inFindingNextMatch && !GlobalVars.inStartPlayerAttack && GlobalVars.isWorldFinishedPopulating)
				{
					// Loading windows are closed only when not matchmaking, not attacking, and
					// with the world built.
					if (WinMgr.GetInstance().IsLoadingWinActive())
					{
						WinMgr.GetInstance().SetLoadingWinActive(false);
					}
					//we are actually on mode of the ui loading bars
					//we are returning from sleep
					//need to show the loading win and close it after animation
					if (WinMgr.GetInstance().loadinGlobeWin.gameObject.activeSelf == true) 
					{
						WinMgr.GetInstance().loadinGlobeWin.EnterWorld(() => { });
					}
				}
			}
		}
	}
	
	public void SoftReset() { SoftReset(false); }
	/// <summary>
	/// Clears idle, AFK, hash, in-flight and sale state right away, then checks the connection
	/// asynchronously. When online, it resets the transport, saves a replay and runs
	/// SoftResetHelper, going home first if needed. When offline, it shows a retry popup that calls
	/// SoftReset again.
	/// </summary>
	public void SoftReset(bool languageChange)
	{
		NativeAlertManager.Instance.DismissDialogue();

		GlobalVars.isPossiblyIdle = false;
		GlobalVars.isPossiblyAFK = false;
		GlobalVars.firstConnectedLoginTime = 0L;
		GlobalVars.lastInputTime = GetLocalTime();
		GlobalVars.EventSystemHash = "0";
		GlobalVars.AgeUpDealHash = "0";
		GlobalVars.SpeedUpInFlight = 0;
		GlobalVars.ManualsInFlight = 0;
		GlobalVars.requestingInventoryUpdate = false;
		ArtifactModifierLevelUpWinController.OnSoftReset();
		ArtifactModifierSlotController.OnSoftReset();
		GlobalVars.ResetPopupHashes();

		GlobalVars.HasOpenedMultipopDrawer = false;
		
		if (gameConfig != null)
		{
			if ( gameConfig.promoConfigs != null ) { gameConfig.promoConfigs.Clear(); }
			if ( gameConfig.saleConfigs != null ) { gameConfig.saleConfigs.Clear(); }
			if ( gameConfig.conditionalSaleConfigs != null ) { gameConfig.conditionalSaleConfigs.Clear(); }
		}
		
		// Increments on every call, including calls that later return early or find no connection.
		SoftResetCounter++;

		PlaySplashFromSoft();
		
		WinMgr.GetInstance().OnSoftReset();
		LeagueMgr.instance.Reset();
		OffScreenNotifMgr.Instance.Reset();

		Util.HasInternetConnection((bool yesNo) =>
		{
			if (yesNo)
			{
				// Stops a second soft reset while one is in progress, unless an asset bundle
				// failure needs to re-enter.
				if ( GlobalVars.isInSoftReset && ! GlobalVars.isInAssetBundleFailure )
				{
					return;
				}
				GlobalVars.isInSoftReset = true;

				if (m_server != null)
				{
					m_server.ResetTransport();
					m_server.ResetBatchesFlushedThisTick();	
				}
				
				ResetSoftResetBools();
				
				DestroyBubbleTexts();
				
				WinMgr.GetInstance().HideAndResetUnseenClanChatNotifcation();
				
				m_languageChange = languageChange;
				
				WinMgr.GetInstance().StartLoadingBarStep("awake_save_replay", 1f);
				SaveReplay((AttackHistoryData ahd) =>
				{
					if(!GetInstance().IsAtPeacefulHome())
					{
						GoBackHome(() => 
						{
							// The reset flags are cleared again once GoBackHome completes, before
							// the helper runs.
							ResetSoftResetBools();
							SoftResetHelper();
						});
					}
					else
					{
						SoftResetHelper();
					}
				});
			}
			else
			{
				String confirmPopupMsg = miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + miscMessagesMgr.GetWithLoc("settings_win_player_id") + userId;

				WinMgr.GetInstance().ShowConfirmPopup(
					miscMessagesMgr.GetWithLoc("error_connection_title"),
					confirmPopupMsg,
					SoftReset,
					miscMessagesMgr.GetWithLoc("action_try_again"),
					null);
				
				Analytics.GetEvent<ErrorEvent>().Error("network_connection_error", "SoftReset", "No intenet on soft reset");

				GlobalVars.inPersistenceError = true;
				// Clearing isInSoftReset lets the retry pass the in-progress guard.
				GlobalVars.isInSoftReset = false;
			}
		});
		
		// This line and the gate clear below run as soon as the connection check starts, not
		// inside its callback.
		GlobalVars.isWaitingForAttackToComplete = false;

		//hack to make gates work after game gets exit with app prompt active
		if(promptingGates != null)
		{
			promptingGates = null;
		}
	}
	
	private void ResetSoftResetBools()
	{
		// Clears the world, battle and loading flags, along with the init-complete flags so that
		// config, asset and localization init run again; PostFTUEAssetsRequired is set back to
		// true.
		GlobalVars.isUnderAttack = false;
		GlobalVars.inPersistenceError = false;
		GlobalVars.isWorldFinishedPopulating = false;
		GlobalVars.isInBattleCompletion = false;
		GlobalVars.isInWorldInitialization = false;
		GlobalVars.isLoadingPlayer = false;
		GlobalVars.isInReplayInitialization = false;
		GlobalVars.useWorldWarLayout = false;
		initConfigsComplete = false;
		initAssetsComplete = false;
		initLateAssetsComplete = false;
		initLocComplete = false;
		PostFTUEAssetsRequired = true;
		m_isPlayerLoaded = false;
		AdMgr.InVideoAd = false;
	}
	
	private void SoftResetHelper()
	{
		// Ends the replay step and the AFK window, notifies registered entities, resets the UI,
		// stops coroutines and the connection check, ends analytics, resets rails, and raises
		// m_restartFlag and isResetting.
		if (WinMgr.GetInstance() != null)
		{
			WinMgr.GetInstance().FinishLoadingBarStep("awake_save_replay");
			WinMgr.GetInstance().HideAfkWin();
		}
		
		foreach (EntityController gameObject in m_onSoftResetCallbackList)
		{
			gameObject.OnSoftReset();
		}
		// The list is emptied after the notifications, so an entity is told once per reset and
		// must register again for the next one.
		m_onSoftResetCallbackList.Clear();
		
		ResetUI();
		StopEverything();
		Util.StopInternetConnectionCheck();
		
		Analytics.EndAllEvents();
		Analytics.GetEvent<LoginEvent>().LoginType("soft_reset");
		
		if (RailsMgr.Instance != null)
		{
			RailsMgr.Instance.Reset();
		}
		GetInstance().GameInput.EnableInput();
		m_restartFlag = true;
		m_isRestarting = false;
		GlobalVars.isResetting = true;
		GlobalVars.isWakingUp = false;
		GlobalVars.isPossiblyIdle = false;
		GlobalVars.isPossiblyAFK = false;
		GlobalVars.hasShownNetworkErrorPopup = false;
		GlobalVars.EventSystemHash = "0";
		GlobalVars.AgeUpDealHash = "0";
		GlobalVars.ResetPopupHashes();

		GlobalVars.HasOpenedMultipopDrawer = false;

		if (QuestMgr.instance != null)
		{
			QuestMgr.instance.StartUpdates();
		}

		// ensure that UpdateLeagueButtonClanMeter runs after soft reset
		m_lastLeagueSpriteName = string.Empty;
	}
	
	/// <summary>
	/// Holds the running InitOtherGameSystemsOnSoftReset coroutine, so a repeat call can stop it
	/// before starting a new one.
	/// </summary>
	private Coroutine m_softResetInit;

	/// <summary>
	/// Tears down campaigns, windows, HOTween tweens and tilesets. Outside login keep, it also
	/// clears pools and simulated entities. It then restarts init coroutines on initCoroutines.
	/// </summary>
	public void ResetForChanges()
	{
		if(campaignMgr != null)
		{
			campaignMgr.Reset();
		}

		WinMgr.GetInstance().Reset();
		HOTween.Kill();
		WinMgr.GetInstance().DestroyAll();
		
		DestroyTilesets();

		if( ! isInLoginKeep )
		{
			Util.FlushAllPools();

			if (m_entitiesInSimulation != null)
			{
				foreach(EntityController entity in m_entitiesInSimulation)
				{
					if(entity != null)
					{
						// Each entity is deactivated before it is dismissed back to the factory.
						entity.gameObject.SetActive(false);
						GameObjectFactory.DismissObject(entity, true);
					}
				}
				m_entitiesInSimulation.Clear();
			}
		}
		
		Util.OnLowMemoryNotification();

		EntityController.ResetCountByType();
		InitCoroutines init = initCoroutines;
		stuffNeedsHomeReady = false;
		if (m_softResetInit != null)
		{
			init.StopCoroutine(m_softResetInit);
		}
		m_softResetInit = init.StartCoroutine(InitOtherGameSystemsOnSoftReset());

		// Win controller prefabs and WinMgr are rebuilt only if they had completed and are not
		// already running. Their ready flags are cleared before the coroutines start.
		if ( controllerPrefabsReady && ! m_initWinControllerPrefabsRunning)
		{
			controllerPrefabsReady = false;
			init.StartCoroutine( InitWinControllerPrefabs() );
		}

		if ( initWinMgrComplete && ! m_initWinMgrRunning)
		{
			initWinMgrComplete = false;
			init.StartCoroutine( InitWinMgr() );
		}
	}

	private void StopEverything()
	{
		gemModifier = 0;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// Unity's StopAllCoroutines stops only coroutines started on this behaviour, so coroutines
		// on initCoroutines keep running.
		StopAllCoroutines();
	}

	private void DestroyBubbleTexts()
	{
		BubbleText.controllers.ForEach( x => {
			Destroy(x);
		});
		// Emptying the list after Destroy leaves no references to destroyed controllers.
		BubbleText.controllers.Clear();
	}
}
