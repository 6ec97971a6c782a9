/*
 * Drives Main's per-frame game loop and holds several save, camera, particle and cleanup helpers.
 * FixedUpdate always runs blackout cleanup and bundle sync, then returns early until simulation,
 * world, asset and localization setup are all done. After that it runs, in a fixed order, entity
 * simulation and deferred removal, home-only harvest saves and retraining, one-shot work set by
 * flags, saving, input, replay playback or troop deployment, and then the other managers. Update
 * handles the server, resume logic, the idle check at a set interval and per-entity rendering, and
 * the MiscTick and RestartDetectionTick coroutines poll every frame. Flags such as dirty,
 * m_needsNationDisplayRefresh, m_hasQueuedSpellCast and m_restartFlag are set elsewhere and
 * consumed here, each cleared when its work runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ElreVel.Dbat.Game;
using UnityEngine;

public partial class Main : MonoBehaviour
{
	void FixedUpdate()
	{
		// Every step below runs inside this scope, so the whole fixed step is timed under one key,
		// while each nested ScopeProfiler times a single step.
		using (new DbatLogStatDurationOfScope<float>("Main/FixedUpdate", 1000))
		{
			//Clean up blackout if necessary
			if (blackout.activeSelf && !AdMgr.InVideoAd)
			{
				using (new ScopeProfiler("DisableBlackout", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					DisableBlackout();
				}
			}

			using (new ScopeProfiler("BundleSyncTick", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				// Runs before the init gate, so bundle syncing keeps advancing while the game is
				// still loading.
				BundleSyncTick();
			}

			if (!initSimulationComplete || !GlobalVars.isWorldFinishedPopulating || !initAssetsComplete ||
			    !initLocComplete)
			{
				// Records the skipped frame so the entity tick below can tell it is running just
				// after startup or a stall.
				lastSkippedFixedFrame = Time.frameCount;
				return;
			}

			using (new ScopeProfiler("FixedUpdateEntities", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				if (ShouldFixedUpdateEntities())
				{
					// A named sample is only taken within two frames of a skipped one: if frame
					// 100 was skipped, frames up to 102 get "EntitySimTick" and from 103 the name
					// is null.
					PrintProfileSample sample = PrintProfiler.BeginNamedSample(lastSkippedFixedFrame + 2 >= Time.frameCount
						? "EntitySimTick"
						: null);

					foreach (EntityController entity in m_entitiesInSimulation)
					{
						entity.SimTick();
					}

					PrintProfiler.EndNamedSample(ref sample);
				}

				//Process entity removal
				for (int i = m_entitiesToRemove.Count - 1; i >= 0; i--)
				{
					// The loop runs backwards because entries are removed from m_entitiesToRemove
					// during it; an entity that is not yet safe to dismiss stays queued and is
					// tried again on the next fixed step.
					EntityController ec = m_entitiesToRemove[i];
					if (ec.IsSafeToDismiss())
					{
						GameObjectFactory.DismissObject(ec);
						// Taking it out of m_entitiesInSimulation stops both SimTick and
						// RenderTick from reaching it.
						m_entitiesInSimulation.Remove(ec);
						m_entitiesToRemove.Remove(ec);
					}
				}
			}

            if (IsAtPeacefulHome())
            {
				if (m_onHarvestSaveObjects.Count > 0)
				{
					// m_lastHarvestTime works as a countdown, lowered by one fixed step per tick,
					// and the harvest save only runs once it reaches zero or less.
					m_lastHarvestTime -= Time.fixedDeltaTime;
					if (m_lastHarvestTime <= 0)
					{
						using (new ScopeProfiler("ProcessOnHarvestSave", ProfileCategory.General, true,
							       ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							ProcessOnHarvestSave();
						}
					}
				}

				if (InstantRetrainPending) 
	            {
		            // The retrain waits until the blackout is gone, so InstantRetrainPending stays
		            // set and is checked again each tick until then.
		            if(!blackout.activeSelf)
		            {
			            GlobalMessage.Add(miscMessagesMgr.GetWithLoc("retrain_instant"));
			            Util.InstantRetrainAll(pm);
			            InstantRetrainPending = false;
			            pm.AddRetrainVideoViews(1);
		            }
	            }
            }

            if (m_needsNationDisplayRefresh)
            {
	            // The flag is cleared before the refresh, so if RefreshAllDisplays sets it again
	            // the refresh runs once more on the next tick instead of being lost.
	            m_needsNationDisplayRefresh = false;
	            using (new ScopeProfiler("RefreshAllDisplays", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
	            {
					RefreshAllDisplays();
	            }
            }
            if (m_scheduledPlayerLevelUpRewards)
            {
	            m_scheduledPlayerLevelUpRewards = false;
	            using (new ScopeProfiler("DoPlayerLevelUpRewards", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
	            {
		            pm.DoPlayerLevelUpRewards();
	            }
            }
            if (m_hasQueuedSpellCast)
            {
	            m_hasQueuedSpellCast = false;
	            using (new ScopeProfiler("CastQueuedSpellNow", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
	            {
		            InternalCastQueuedSpellNow(m_queuedSpellToCast);
	            }
            }
            using (new ScopeProfiler("QuestMgrUpdate", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
	            QuestMgr.instance.Update();
            }
            using (new ScopeProfiler("ParticleEffectsUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				ParticleEffectsMgr.instance.FixedUpdate();
			}

			// Finishes a daily rewarded video only once the ad has closed, has a reward item, is
			// not from the offer wall and came from the daily placement.
			if (AdMgr.AdRewardData.item != null && !AdMgr.InVideoAd && !AdMgr.AdRewardData.offerWall && AdMgr.GetCurrentPlacement() == GlobalVars.DailyRewardedVideoPlacement) {
				// The completed count only rises while it is below the watched count, so this path
				// never makes it exceed the watched count.
				if (pm.GetDailyVideosWatched() > pm.GetDailyVideosCompleted()) {
					pm.AddDailyVideosCompleted(1);
				}
				DBG.Log(string.Format("VIDEO_ADS: Main.FixedUpdate: Daily Videos Watched: {0} | Daily Videos Completed: {1}", GetInstance().pm.GetDailyVideosWatched(), GetInstance().pm.GetDailyVideosCompleted()));
				AdMgr.DisplayReward();
				if ( WinMgr.GetInstance().IsDailyVideoWinActive() ) {
					TrySecondVideoAdsFTUE();
				} 
			}

			//Ordering matters, save must come before process TroopRequest as later will dirty the flag by deploying unit
			if (dirty)
			{
				// Saving takes two ticks: the first dirty tick only arms m_saveObjectsFlag, and
				// the next tick that is still dirty saves and clears both flags, so several
				// changes close together end up in one save.
				if (m_saveObjectsFlag)
				{
					using (new ScopeProfiler("SaveObjects", ProfileCategory.General, true,
						ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
					{
						m_saveObjectsFlag = false;
						SavePlayerState();
						SaveWorld();
						dirty = false;
					}
				}
				else
				{
					m_saveObjectsFlag = true;
				}
			}

			using (new ScopeProfiler("InputHandlerTick", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				inputHandler.Tick();
			}

			// Replay playback and live troop deployment never run in the same tick; neither runs
			// during battle completion, and deployment is also skipped at home and while a next
			// match is being found.
			if (m_currentPlayState == GamePlayState.Replay && !GlobalVars.isInReplayInitialization && !GlobalVars.isInBattleCompletion)
			{
				using (new ScopeProfiler("ReplayTick", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					// The replay is driven by m_fixedUpdateCount, which is only incremented after
					// this branch, so each tick passes the count from before the increment.
					m_replay.Tick(m_fixedUpdateCount);

					if (GlobalVars.isInReplayTestMode)
						replayTester.Tick();

					// Updating lastInputTime here means a running replay counts as player input.
					GlobalVars.lastInputTime = GetLocalTime();
					if (GetInstance().ShouldBattleLogData() || GetInstance().ShouldReplayLogData())
						replayTester.RecordPositionHash();
				}
			}
			else if (!IsAtPeacefulHome() && !GlobalVars.isInBattleCompletion && !GlobalVars.inFindingNextMatch)
			{
				using (new ScopeProfiler("TroopDeploy", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					if (GlobalVars.isInReplayTestMode && GlobalVars.isWorldFinishedPopulating &&
					    !GlobalVars.isInReplayInitialization)
					{
						using (new ScopeProfiler("ReplayTester.Tick", ProfileCategory.General, true,
							ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							replayTester.Tick();
						}
					}

					// Requests are deployed in queue order; while the replay branch is active, or
					// at home, they stay queued until a tick reaches this branch.
					foreach (TroopRequest troopRequest in m_troopRequests)
					{
						using (new ScopeProfiler("ProcessTroopRequest", ProfileCategory.General, true,
							ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							using (new ScopeProfiler("NoTroopsZoneHide", ProfileCategory.General, true,
								ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
							{
								noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().Hide();
							}

							EntityController troop = DeployTroopByModel(troopRequest.model, troopRequest.position, pm, troopRequest.master);

							using (new ScopeProfiler("TroopCanSurvive", ProfileCategory.General, true,
								ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
							{
								// Only a plain troop that the player deployed can survive: donated
								// or summoned troops, generals, mercenaries, paratroopers, troops
								// with a master and replay minions cannot.
								bool canSurvive = !troopRequest.isDonated && troopRequest.summoningEntity == 0 && !troop.IsGeneral() &&
								                  !troop.IsMercenary() && !troop.IsParatrooper() &&
								                  !troop.HasTroopMaster() && !troop.IsMinionInReplay();
								troop.SetCanSurvive(canSurvive);
							}

							using (new ScopeProfiler("RailsMgr.OnSummonTroops", ProfileCategory.General, true,
								ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
							{
								//Go through all the rail sequences to see if units are getting summoned to that trigger a sequence
								RailsMgr.Instance.OnSummonTroops(troop.entityId, 1);
							}

							using (new ScopeProfiler("OnTroopDeployed", ProfileCategory.General, true,
								ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
							{
								battleMgr.OnTroopDeployed(troop, troopRequest);
							}
						}
					}

					// Clearing after the loop keeps the list unchanged while it is being iterated.
					m_troopRequests.Clear();

					if (GetInstance().ShouldBattleLogData() || GetInstance().ShouldReplayLogData())
						replayTester.RecordPositionHash();
				}
			}
			// Counts only fixed steps that got past the init gate, which is the clock the replay
			// uses.
			m_fixedUpdateCount++;

			if (m_needsMeshRebuild)
			{
				using (new ScopeProfiler("TroopsZoneRebuildMesh", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					noTroopsZoneManager.GetComponent<NoTroopsZoneManager>().RebuildMesh();
				}
				// Cleared after the rebuild, so any later request sets it again and triggers
				// another rebuild.
				m_needsMeshRebuild = false;
			}

			using (new ScopeProfiler("BattleMgrUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				battleMgr.FixedUpdate();
			}
			
			if (m_currentSequence != null)
			{
				using (new ScopeProfiler("SequenceUpdate", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					m_currentSequence.Update();
				}
			}

			if (GlobalVars.isWorldFinishedPopulating)
			{
				using (new ScopeProfiler("ProcessSimulationQueueNow", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					ProcessAddToSimulationQueueNow();
				}
			}

			if (m_delayedNavGridUpdates.Count > 0)
			{
				using (new ScopeProfiler("DoDelayedGridUpdates", ProfileCategory.General, true,
					ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					DoDelayedGridUpdates();
				}
			}

			using (new ScopeProfiler("OffScreenNotifMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				//Do off screen notif
				OffScreenNotifMgr.Instance.FixedUpdate();
			}

			using (new ScopeProfiler("TollMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				TollMgr.instance.FixedUpdate();
			}

			using (new ScopeProfiler("SpecialDealMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				SpecialDealMgr.instance.FixedUpdate();
			}

			using (new ScopeProfiler("LeagueMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				LeagueMgr.instance.FixedUpdate();
			}

			using (new ScopeProfiler("CTWEventMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				campaignMgr.GetCTWEventMgr().FixedUpdate();
			}

			using (new ScopeProfiler("FloodSearchManager.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				FloodSearchManager.FixedUpdate();
			}

			using (new ScopeProfiler("HealthBarMgr.FixedUpdate", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				HealthBarMgr.FixedUpdate();
			}
			// At the end of each fixed step no save of the player state may still be waiting to
			// run.
			DBG.Assert(!m_doDeferSavePlayerState, string.Empty);

			if (fuzzedMemoryModified && !fuzzedMemoryReported)
			{
				DBG.Log("Detected unexpected memory modification", DBG.LogSeverity.ERROR);
				// The reported latch means the memory modification error is logged once, however
				// many ticks the condition stays true.
				fuzzedMemoryReported = true;
			}
			
			// Server batches are flushed every fixed step only when the global option is on and
			// the player is at home.
			if (GlobalVars.FLUSH_ON_EACH_FIXED_UPDATE && IsAtPeacefulHome())
				m_server.FlushAllBatches(ServerNXMREST.BatchType.NONE);
		}
	}

	/// <summary>
	/// Called from Update at the heartbeat interval; once isPossiblyIdle is set this method never
	/// shows the dialog again, since it does not clear the flag itself.
	/// </summary>
	public void CheckForIdle()
    {
        if( GlobalVars.ForceDisableIdle )
        {
            return;
        }

        // Besides requiring a loaded player and idle input, the check never fires in the editor or
        // during the FTUE.
        if (   GetInstance().pm != null
            && inputHandler.HasBeenIdle()
            && !GlobalVars.isPossiblyIdle
            && !Application.isEditor
            && !GetInstance().pm.IsInFTUE()
           )
        {
            
            GlobalVars.isPossiblyIdle = true;
            // Shared between the button callback and the timer below, so the timer can tell
            // whether the player reacted in time.
            bool idleDialogOkPressed = false;
            GlobalVars.lastInputTime = GetLocalTime();
            m_inputArbitrator.OnOpenWindow();
            NativeAlertManager.Instance.ShowNativeAlertWithMsgAndBtn(miscMessagesMgr.GetWithLoc("idle_timeout_title"), miscMessagesMgr.GetWithLoc("idle_timeout_message"), miscMessagesMgr.GetWithLoc("idle_timeout_button"), () =>
            {
                //Ship builds already log client restart, so no need for logging again
                if(!Util.IsShipBuild())
                {
                    DBG.Log("Idle force quit", DBG.LogSeverity.WARN);
                }
                
                idleDialogOkPressed = true;
                SoftReset();
            
            });

            // Unless the button was used by then, StopEverything runs after 14 seconds.
            Util.WaitSeconds (14f, delegate {

                if (!idleDialogOkPressed)
                {
                    StopEverything();
                } 

            });
        }
    }

    /// <summary>
    /// Asks the player to type a random number after a set time since login, and stops the game if
    /// they do not pass in time.
    /// </summary>
    public void CheckForAFK()
    {
        //Is already activating anti-bot mechanism
        if (GlobalVars.isPossiblyAFK || GlobalVars.isWakingUp || GetInstance().pm.IsInFTUE())
            return;

        // The captcha is held back while a single-player battle is raging, a real multiplayer
        // attack is not yet completing, or the loading window is open.
        bool isBattleActiveOrLoading = (IsInSinglePlayerAttack() && battleMgr.IsBattleRaging()) ||
                                            (IsInRealMultiplayerPlayerAttack() && !GlobalVars.isInBattleCompletion) ||
                                            WinMgr.GetInstance().IsLoadingWinActive();

        // The millisecond difference is divided by 1000 to compare in seconds: 7,200,000 ms since
        // firstConnectedLoginTime is 7200 seconds.
        if (!isBattleActiveOrLoading && (GetUnwarpedTimeMilliseconds() - GlobalVars.firstConnectedLoginTime) / 1000.0d > GlobalVars.CAPTCHA_TIMEOUT_SECONDS)
        {
            GlobalVars.isPossiblyAFK = true;
            bool afkDialogSucceeded = false;
            bool everythingStopped = false;

            //Could've used something like GUID, but I'd like to make it easier for the player, so simple numeric instead
            string captchaText = UnityEngine.Random.Range((int)Mathf.Pow(10, GlobalVars.CAPTCHA_TEXT_LENGTH - 1),
                    (int)Mathf.Pow(10, GlobalVars.CAPTCHA_TEXT_LENGTH) - 1).ToString();

            // captchaText comes from Random.Range with an int upper bound that is exclusive; for a
            // length of 4 that is 1000 to 9998, so it always has exactly that many digits.
            string fullCaptchaText = miscMessagesMgr.GetWithLoc("idle_timeout_title") + "\n" +
                                     miscMessagesMgr.GetWithLoc("idle_timeout_check_message") + "\n\n" +
                                     UIMarkup.captchaColor + captchaText + UIMarkup.endMarkup;
            
            //Show and handle captcha
            WinMgr.GetInstance().ShowAFKPopup(fullCaptchaText, (string entry) => 
            {
                //Clean up the entry
                entry = entry.Trim().Replace("\n", string.Empty);
                            
                //Handle check if input is correct
                if (entry == captchaText)
                {
                    // Clearing isPossiblyAFK lets later calls of this method start a new check.
                    GlobalVars.isPossiblyAFK = false;

                    //Reset the inactive timer to avoid the entry showing up again immediately
                    GlobalVars.firstConnectedLoginTime = (long)GetUnwarpedTimeMilliseconds();

                    WinMgr.GetInstance().HideAfkWin();
                    afkDialogSucceeded = true;

                    //Callback when AFK dialog got passed after everything has already stopped
                    if (everythingStopped)
                        SoftReset();
                }
                else
                {
                    GlobalMessage.Add(UIMarkup.errorColor + miscMessagesMgr.GetWithLoc("idle_timeout_check_failed") + UIMarkup.endMarkup);
                }

            });

            
            //Wait for some seconds until stopping the game due to not passing the captcha
            Util.WaitSeconds(GlobalVars.IDLE_INACTION_SECONDS, delegate
            {
                //Callback when AFK dialog not passed and still showing
                if (!afkDialogSucceeded && WinMgr.GetInstance().IsAFKWinActive())
                {
                    // Setting this lets a correct entry that arrives after the game has stopped
                    // recover it through SoftReset.
                    everythingStopped = true;
                    StopEverything();
                }
            });
        }
    }

    public void StopSequence()
	{
		// With no current sequence, FixedUpdate skips the sequence update.
		m_currentSequence = null;
	}

    #region Cheats
    private void ShowTerminal()
    {
        // On real mobile devices the keyboard is shown; elsewhere the terminal is opened.
        if (Util.IsReallyMobileDevice())
        {
            GetInstance().inputHandler.ShowKeyboard();
        }
        else
        {
            GetInstance().terminalHelper.OpenTerminal();
        }
    }
    #endregion

    public void DeserializeEntityJSONObjects(PlayerModel pm, object[] entityArray, Action<List<EntityController>> OnComplete)
	{
		// Runs the deserialization as a coroutine, so OnComplete is called later and not before
		// this method returns.
		StartCoroutine(_DeserializeEntityJSONObjects(pm, entityArray, OnComplete));
	}

	public IEnumerator _DeserializeEntityJSONObjects(PlayerModel pm, object[] entityArray, Action<List<EntityController>> OnComplete)
	{
		List<EntityController> gameObjects = new List<EntityController>();
		// An empty array calls OnComplete at once with an empty list.
		if (entityArray.Length == 0)
		{
			OnComplete(gameObjects);
			yield return 0;
		}
		else
		{
			foreach (Dictionary<string, object> jsonEntityData in entityArray)
			{
				try
				{
					// An entry that fails to build is logged and skipped, so the list given to
					// OnComplete holds only the entities that were created.
					EntityController ec =
						GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string) jsonEntityData["entityId"]), pm, jsonEntityData);

					gameObjects.Add(ec);
				}
				catch (Exception e)
				{
					DBG.Log(
						"Unable to deserialized object " + (string) jsonEntityData["entityId"] + " : " + e,
						DBG.LogSeverity.ERROR);
				}

				// initCounter is global and post-incremented, so it yields whenever the count
				// before incrementing is a multiple of InitSpeed; with InitSpeed 10 that is once
				// every ten entities, counted across calls.
				if (GlobalVars.initCounter++%GlobalVars.InitSpeed == 0)
				{
					yield return 0;
				}
			}
		
			// OnComplete is called before the final yield, in the same frame as the last entity.
			OnComplete(gameObjects);
			yield return 0;
		}
	}

	public void DisablePersistence()
	{
		// After this, IsLoggedIn returns false.
		m_isPlayerLoaded = false;
	}

	private void Update()
	{
		// Dbat is updated first, with real time since startup rather than scaled game time.
		Dbat.UpdatePrimary(Time.realtimeSinceStartup);

		//Ensure this is at the end of Unity cycle
		using (new ScopeProfiler("ScalabilityMgrUpdate", ProfileCategory.General, true,
			ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			ScalabilityMgr.Update();
		}

		using (new ScopeProfiler("ServerUpdate", ProfileCategory.General, true,
			ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			m_server.Update();
		}

		if (m_triggerApplicationResumeLogic)
		{
			m_triggerApplicationResumeLogic = false;
			using (new ScopeProfiler("OnApplicationResume", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				OnApplicationResume();
			}
		}

		// Uses real time, so the idle check runs about once per IDLE_CHECK_HEARTBEAT_SECONDS even
		// if game time is scaled or paused.
		if (Time.realtimeSinceStartup - m_lastIdleCheckTime > GlobalVars.IDLE_CHECK_HEARTBEAT_SECONDS)
		{
			using (new ScopeProfiler("CheckForIdle", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				CheckForIdle();
			}

			// The timestamp is taken after the check, so the interval counts from the end of the
			// last check.
			m_lastIdleCheckTime = Time.realtimeSinceStartup;
		}

		using (new ScopeProfiler("EntityRenderTick", ProfileCategory.General, true,
			ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			// Rendering walks the same list that FixedUpdate simulates, once per frame rather than
			// once per fixed step.
			foreach (EntityController entity in m_entitiesInSimulation)
			{
				entity.RenderTick();
			}
		}
	}

	/// <summary>
	/// Runs once per frame forever; the HUD updates only after the world has populated, and the
	/// daily video flag is set whenever the reset time has passed, with nothing here clearing it.
	/// </summary>
	IEnumerator MiscTick()
	{
		while (true)
		{
			using (new ScopeProfiler("MiscTick", ProfileCategory.General, true,
				ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				DBG.Update();

				if (m_world != null)
				{
					m_world.Update();
				}

				if (initWinMgrComplete && GetInstance().pm != null && initConfigsComplete)
				{
					if (GlobalVars.isWorldFinishedPopulating)
						updateHud(GetInstance().pm);

					//Check for daily video reset
					if (getUnwarpedTime() > GetInstance().pm.GetDailyVideoResetTime())
					{
						GlobalVars.UpdateDailyVideoRewards = true;
					}
				}
			}

			yield return 0;
		}
	}

	/// <summary>
	/// m_isRestarting blocks a second restart while one is running; queued additions are dropped
	/// before the restart starts.
	/// </summary>
	IEnumerator RestartDetectionTick()
	{
		while (true)
		{
			if (m_restartFlag && !m_isRestarting)
			{
				using (new PrintProfileScope("RestartDetectionTick"))
				{
					m_entitiesToAddQueue.Clear();
					m_restartFlag = false;
					m_isRestarting = true;
					if (!IsAtPeacefulHome())
					{
						// From a battle, the restart flags are cleared only when GoHomeFromBattle
						// calls back; at home LoginPreparation runs and m_isRestarting is not
						// cleared here.
						GoHomeFromBattle(() =>
						{
							m_isRestarting = false;
							GlobalVars.isResetting = false;
						});
					}
					else
					{
						LoginPreparation();
					}
				}
			}
			yield return 0;
		}
	}
    
	public bool IsLoggedIn()
    {
        return m_isPlayerLoaded;
    }

	private List<EntityController> GetSimEntitiesCopy()
	{
		// Returns a shallow copy so callers can iterate while the simulation list itself changes.
		List<EntityController> copy = new List<EntityController>();
		foreach (EntityController ec in m_entitiesInSimulation)
		{
			copy.Add(ec);
		}
		return copy;
	}
    public void GetSaveData(Action<object> OnComplete, bool savePlayerId = true)
	{
		Dictionary<string, object> savedData = new Dictionary<string, object>();
		// Builds one dictionary with the version, player, campaign, achievement, quest and entity
		// data and passes it to OnComplete.
		savedData["version"] = "2";
		savedData["player"] = pm.GetSaveData(savePlayerId, false);
		savedData["campaign"] = campaignMgr.GetSaveObject();
		savedData["achievements"] = AchievementMgr.instance.GetSaveObject();


		ICollection<EntityController> gameObjects = GetPersistentObjectsFromList(m_entitiesInSimulation); 

		// The array is sized by the persistent object count, but only objects Unity still
		// considers alive are written, packed from index 0, so any remaining slots stay null.
		var objectSaveData = new Dictionary<string, object>[gameObjects.Count];

		savedData[QuestMgr.instance.GetType().ToString()] = QuestMgr.instance.GetSaveData();

		int i = 0;
		foreach(var gameObject in gameObjects)
		{
			if (gameObject)
			{
				objectSaveData[i] = Util.GameObjectToDictionary(gameObject);
				i++;
			}
		}
		savedData["entities"] = objectSaveData;

		if (Util.IsMobileDevice()) 
		{
			OnComplete(savedData);
		}
		else 
		{
			OnComplete(savedData);
        }
	}

	private void InternalSaveDataCallback(ServerTransportData data) 
	{
		// Only failed blob saves are logged; success is silent.
		if ( !data.Success )
		{
			DBG.Log("Failed to save blob", DBG.LogSeverity.WARN, DBG.Category.Server);
		} 
	}

	public object GetPlayAreaSaveData()
	{
		Dictionary<string, object> savedData = new Dictionary<string, object>();


		// Index i advances for every live entity, saved or not, so positions follow
		// m_entitiesInSimulation and slots for entities without the play_area or fixed_background
		// tag stay null.
		var objectSaveData = new Dictionary<string, object>[m_entitiesInSimulation.Count];
		savedData["entities"] = objectSaveData;

		int i = 0;
		foreach(var gameObject in m_entitiesInSimulation)
		{
			if (gameObject)
			{
				if(Tag.HasTag(gameObject , TagEnum.play_area) ||
				    Tag.HasTag(gameObject , TagEnum.fixed_background))
				{
					objectSaveData[i] = Util.GameObjectToDictionary(gameObject);
				}
				i++;
			}
		}
		return savedData;

	}

    //Particle Helpers
    public void ParticleAttackTap(Vector3 location, int radius)
    {
        ParticleEffectsMgr.instance.Play(TagEnum.attackTap, location, radius);
    }

    public void ParticleGroundExplosion(Vector3 location, int radius)
    {
        ParticleEffectsMgr.instance.Play(TagEnum.groundExplosion, location, radius);
    }

    public void ParticleAirTrapExplosion(Vector3 location, int radius, int level)
    {
		// Levels 1 to 3 pick their own effect; any other level falls back to the level 1 effect.
		switch (level) {
		case 1:
			ParticleEffectsMgr.instance.Play (TagEnum.Trap_Air_1_FX, location, radius);
			break;
		case 2:
			ParticleEffectsMgr.instance.Play (TagEnum.Trap_Air_2_FX, location, radius);
			break;
		case 3:
			ParticleEffectsMgr.instance.Play (TagEnum.Trap_Air_3_FX, location, radius);
			break;
		default:
			ParticleEffectsMgr.instance.Play (TagEnum.Trap_Air_1_FX, location, radius);
			break;
		}
    }
        
    public void ParticleDestruction(Vector3 location, int radius)
    {
        ParticleEffectsMgr.instance.Play(TagEnum.destruction, location, radius);
    }

    public void RefreshNationSpecificDisplays()
    {
        // The refresh is deferred to the next FixedUpdate that gets past the init gate.
        m_needsNationDisplayRefresh = true;
    }

    public string GetDownloadedTextContents(string assetname, string subdir)
    {
        // The path is persistentDataPath, the formatted subdir and the asset name; a missing file
        // returns an empty string rather than failing.
        string targetFile = Application.persistentDataPath + "/" + Util.EnsureSubdirFormat(subdir) + assetname;

        if (File.Exists(targetFile) == false)
        {
            return "";
        }

        using (StreamReader r = new StreamReader(targetFile))
        {
            return r.ReadToEnd();
        }
    }

    //only use outside the game. if the game runs, cam will have to be regrabbed.
    public void SetMainCameraRender(bool enable)
    {
        Camera cam = Camera.main;

        if (cam == null)
        {
            return;
        }

        // The early returns make the call idempotent: disabling twice does not overwrite the saved
        // mask with 0, and enabling while already enabled does nothing.
        if(!enable && disabledCullingMask)
        {
            return;
        }

        if(enable && !disabledCullingMask)
        {
            return;
        }

        if (!enable)
        {
            // The mask is saved before it is set to 0 so that enabling can restore it exactly.
            previousCullingMask = cam.cullingMask;

            disabledCullingMask = true;
            cam.cullingMask = 0;
        }
        else
        {
            cam.cullingMask = previousCullingMask;
            disabledCullingMask = false;
        }
            

    }

    public void ShowMainCameraRender()
    {
        SetMainCameraRender(true);
    }

    public void PauseCameraDampening(float seconds)
    {
        StartCoroutine(PauseCameraDampeningInternal(seconds));
    }
    private IEnumerator PauseCameraDampeningInternal(float seconds)
    {
        // Ignored when the simulation is not running or a pause is already in progress, so a
        // second call does not extend the current pause.
        if (IsSimulationRunning() && !m_isCameraPaused)
        {
            m_isCameraPaused = true;
            m_inputArbitrator.DisableCameraDampening();
            yield return new WaitForSeconds(seconds);
            m_inputArbitrator.EnableCameraDampening();
            m_isCameraPaused = false;
        }
    }

	public void BuildIntegrityCheck()
	{
		string result = string.Empty;
		try
		{
			Dictionary<string, Dictionary<string, object>> json = new Dictionary<string, Dictionary<string, object>>();
			result = Util.JsonSerialize(json, 25);
		}
		catch (Exception)
		{

		}
		if (result == null)
		{
			result = string.Empty;
		}
		// integrityValue holds the UTF-8 bytes of the serialized text, or zero bytes when
		// serialization throws or returns null.
		integrityValue = Encoding.UTF8.GetBytes(result);
	}

	private static void _GCInternal()
	{
		Debug.Log("GC INTERNAL");
		// The heap is collected five times, then unused assets are unloaded through the main
		// thread queue.
		for (int i = 0; i < 5; i++)
		{
			GC.Collect(); 
		}

		MainThreadQueue.Enqueue(() =>
		{
			//Force texture and prefab collection
			Resources.UnloadUnusedAssets();
		});
	}

	public static void GCForAllLoadScreens()
	{
		// Each of the two public entry points has its own global flag that can turn collection off
		// for that kind of load screen.
		if (GlobalVars.DisableGCForAllLoadScreens)
		{
			return;
		}
		_GCInternal();
	}

	public static void GCForFtueBattleLoadScreen()
	{
		if( GlobalVars.DisableGCForFtueBattleLoadScreen )
		{
			return;
		}
		_GCInternal();
	}

	public static void SetLoadingScreenRetryText()
	{
		// display whatever the UI is showing at the moment as the loader retries
		WinMgr.GetInstance().RegisterLoadingBar(60f);
		// The tooltip shows the localized retry message while the loading bar stays up.
		WinMgr.GetInstance().loadingWin.SetTooltip(GetInstance().miscMessagesMgr.GetWithLoc("error_retrying_server"));
	}

	public int IncrementPaidResourceTotal(TagEnum resourceKey, int resourceGemCost, int amountRequested)
	{
		// figure out how much we've actually paid for in this harvest event
		//
		int gemsSpendOnResource = Math.Min(pm.GetTotalStat(TagEnum.PAID_JP_GEMS), resourceGemCost);
		// The resources for those gems are capped at the requested amount; if the conversion gave
		// 600 and 400 were requested, 400 is returned.
		int amountCollected = Math.Min(BuyoutCalculator.ConvertGemsToBaselineCostResources(resourceKey, gemsSpendOnResource), amountRequested);

		if ( amountCollected > 0 ) 
		{
			// update paid counters
			if (resourceKey == TagEnum.GOLD)
				pm.SimAdd (TagEnum.PAID_GOLD, amountCollected);
			// Only GOLD, FOOD and OIL update a paid counter; other resources return the amount
			// without recording it.
			if (resourceKey == TagEnum.FOOD)
				pm.SimAdd (TagEnum.PAID_FOOD, amountCollected);
			if (resourceKey == TagEnum.OIL)
				pm.SimAdd (TagEnum.PAID_OIL, amountCollected);
		}
		return amountCollected;
	}
}
