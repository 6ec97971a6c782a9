/*
 * Manages asset-bundle download permissions and prompts, reacts to bundle sync failures, and
 * drives login from the version check through player load. GatherPermissions fills the shared
 * downloadPermissions map, which HasPermission, the ShouldPromptFor checks, BundleSyncTick and
 * ChangePermission read or write by indexing it directly, so it has to run first. BundleSyncTick
 * pauses play behind a loading window while required bundles are missing, raises a blocking yes/no
 * prompt through HardPromptForDownload when a needed gate is unapproved, and hands optional
 * downloads to PromptSoftly. LoadPlayer waits for asset, home and localization readiness,
 * initializes the player, recomputes permissions from the player's saved grants, then builds or
 * keeps the world depending on isInLoginKeep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public partial class Main : MonoBehaviour {
	/// <summary>
	/// install and off_rails are sticky: each call ORs the stored value with the default, so once
	/// true they stay true, and the default is true only when the matching hard-prompt flag is off.
	/// Preload and event_loc are rebuilt on every call from the flag or the player's saved grant,
	/// so with a null player they rest on the flag alone. Example: hard prompt on and install
	/// stored false gives false until ChangePermission grants it.
	/// </summary>
	private Dictionary<DownloadGate, bool> GatherPermissions() {
		if (downloadPermissions == null) { downloadPermissions = new Dictionary<DownloadGate, bool>(); }

		var defaultHardPermission = !GlobalVars.BundlePromptHardAos;

		if (downloadPermissions.ContainsKey(DownloadGate.install)) { downloadPermissions[DownloadGate.install] = defaultHardPermission || downloadPermissions[DownloadGate.install]; }
		else { downloadPermissions.Add(DownloadGate.install, defaultHardPermission); }

		if (downloadPermissions.ContainsKey(DownloadGate.off_rails)) { downloadPermissions[DownloadGate.off_rails] = defaultHardPermission || downloadPermissions[DownloadGate.off_rails]; }
		else { downloadPermissions.Add(DownloadGate.off_rails, defaultHardPermission); }

		var defaultPreloadPermission = !GlobalVars.BundlePromptPreloadAos;
		downloadPermissions[DownloadGate.preload] = (defaultPreloadPermission || (player != null && player.IsPreloadGranted()));

		var defaultEventPermission = !GlobalVars.BundlePromptEventAos;
		downloadPermissions[DownloadGate.event_loc] = (defaultEventPermission || (player != null && player.IsEventLocBundlesGranted()));

		return downloadPermissions;
	}
	/// <summary>
	/// Indexes the map directly, so a gate that GatherPermissions has not added throws
	/// KeyNotFoundException.
	/// </summary>
	public bool HasPermission(DownloadGate gate) {
		return downloadPermissions[gate];
	}
	/// <summary>
	/// Records the choice, then passes only grants for gates that map to a bundle loading gate on
	/// to BundleMgr; a denial on such a gate only updates the map. The event_loc branch runs
	/// whenever the first test fails, saving the choice on the player and forwarding it to the
	/// event download logic, so player must already be set.
	/// </summary>
	public void ChangePermission(DownloadGate gate, bool permission) {
		downloadPermissions[gate] = permission;

		BundleConfig.LoadingGate loadingGate;
		if (permission && IsBundleGate(gate, out loadingGate)) { BundleMgr.GrantPermission(loadingGate); }
		else if (gate == DownloadGate.event_loc) {
			player.SetEventLocBundlesPermission(permission);
			ChangeEventDownloadPermission(permission);
		}
	}

	/// <summary>
	/// True only when preload is unapproved, the player is past the first-time flow, no preload
	/// prompt has been shown yet, the preload bundles are not ready and no download window is open.
	/// </summary>
	public bool ShouldPromptForPreload() {
		return !downloadPermissions[DownloadGate.preload] && PostFTUEAssetsRequired && !havePromptedForPreload && !BundleMgr.IsReady(BundleConfig.LoadingGate.preload) && !WinMgr.GetInstance().IsDownloadBundleWinActive();
	}
	/// <summary>
	/// Mirrors the preload check, but for players still in the first-time flow
	/// (PostFTUEAssetsRequired false).
	/// </summary>
	public bool ShouldPromptForOffRails() {
		return !downloadPermissions[DownloadGate.off_rails] && !PostFTUEAssetsRequired && !havePromptedForOffRails && !BundleMgr.IsReady(BundleConfig.LoadingGate.off_rails) && !WinMgr.GetInstance().IsDownloadBundleWinActive();
	}
	/// <summary>
	/// Needs a promo or event splash manager that is initialized but not ready. An open download
	/// window blocks the prompt unless that window is itself for event_loc.
	/// </summary>
	public bool ShouldPromptForEvent() {
		return !downloadPermissions[DownloadGate.event_loc] && !havePromptedForEvent && ((PromoSplashManager.IsInitialized() && !PromoSplashManager.IsReady()) || (EventSplashManager.IsInitialized() && !EventSplashManager.IsReady()))
				&& (!WinMgr.GetInstance().IsDownloadBundleWinActive() || (WinMgr.GetInstance().IsDownloadBundleWinActive() && WinMgr.GetInstance().DownloadBundleWin.DownloadGate == DownloadGate.event_loc));
	}

	/// <summary>
	/// Outcomes: off_rails ready never pauses; install missing always pauses; install ready with
	/// off_rails missing pauses only for players past the first-time flow.
	/// </summary>
	public bool ShouldPauseForBundleDownload() {
		if (BundleMgr.IsReady(BundleConfig.LoadingGate.off_rails)) { return false; }

		if (!BundleMgr.IsReady(BundleConfig.LoadingGate.install)) { return true; }

        if (!PostFTUEAssetsRequired) { return false; }

		return true;
	}

    /// <summary>
    /// Runs once, on the first BundleSyncTick after off_rails becomes ready; off-screen
    /// notifications are re-initialized only during a soft reset.
    /// </summary>
    private void LateAssetsInited() {
        WinMgr.GetInstance().RetryLoadingDependencies();
        SpecialDealWinController.RegisterSpecialDealCallbacks();
		if (GlobalVars.isInSoftReset) {
		    OffScreenNotifMgr.Instance.Init();
		}
    }
    private void BundleSyncTick() {
		// With bundles disabled both completion flags are forced true, which lets LoadPlayer's
		// wait loop pass.
		if (DisableAssetBundles) {
			initAssetsComplete = true;
            initLateAssetsComplete = true;
            return;
		}

        if (BundleMgr.IsReady(BundleConfig.LoadingGate.off_rails)) {
            if (!initLateAssetsComplete) {
                LateAssetsInited();
                initLateAssetsComplete = true;
            }
        }

		// While paused, each call refills the error buffer timer, refreshes lastInputTime and
		// clears initAssetsComplete so LoadPlayer keeps waiting.
		if (ShouldPauseForBundleDownload()) {
			m_assetBundleDownloadingBufferTimeLeft = GlobalVars.TIME_BEHIND_FOR_ERROR;
			m_inAssetBundleDownloadingBufferTime = true;
			GlobalVars.lastInputTime = GetLocalTime();
			initAssetsComplete = false;

			// Install ready means only off_rails is missing, so the in-game loading window is
			// shown; otherwise the game-start loading and globe windows are. Progress is read for
			// whichever gate is still downloading.
			var showLoadingWin = BundleMgr.IsReady(BundleConfig.LoadingGate.install);
			if (showLoadingWin) { WinMgr.GetInstance().SetLoadingWinActive(true); }
			else {
				WinMgr.GetInstance().SetLoadingWinActiveGameStart(true);
				WinMgr.GetInstance().SetLoadingGlobeWinActive(true);
			}
			int downloaded, total;
			var where = showLoadingWin ? BundleConfig.LoadingGate.off_rails : BundleConfig.LoadingGate.install;
			BundleMgr.GetProgress(where, out downloaded, out total);

			// The label names the file in progress: 3 of 10 done shows (4/10) and the bar at 0.3,
			// and Min caps it at (10/10) once all are done. A zero total skips the label and both
			// prompts.
			if (total > 0) {
                var loadingWin = WinMgr.GetInstance().loadingWin;
                loadingWin.tipLabel.text = string.Format("{0} ({1}/{2})",
					miscMessagesMgr.GetWithLoc("asset_bundle_downloader_Downloading"),
					Mathf.Min(downloaded + 1, total),
					total
				);
				WinMgr.GetInstance().ShowSecondaryLoadingBar((float)downloaded / (float)total);

                // if at the install portion and is waiting on permission to continue
                if (where == BundleConfig.LoadingGate.install && !downloadPermissions[DownloadGate.install]) {
                    // The install prompt also lists the off_rails size because approving it grants
                    // both gates, so the player agrees to the whole required download at once.
                    var additionalDownload = new Dictionary<DownloadGate, long>();
                    additionalDownload.Add(DownloadGate.install, BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.install));
                    additionalDownload.Add(DownloadGate.off_rails, BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.off_rails));
                    HardPromptForDownload(additionalDownload, () => {
                        // on yes
                        ChangePermission(DownloadGate.install, true);
                        ChangePermission(DownloadGate.off_rails, true);
                    });
                }
                // at the off rails install portion and is waiting on permission to continue
                else if (!downloadPermissions[DownloadGate.off_rails]) {
                    // Reached while off_rails is downloading, or while install is downloading with
                    // install already approved; either way only the off_rails size is asked for.
                    var additionalDownload = new Dictionary<DownloadGate, long>();
                    additionalDownload.Add(DownloadGate.off_rails, BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.off_rails));
                    HardPromptForDownload(additionalDownload, () => {
                        // on yes
                        ChangePermission(DownloadGate.off_rails, true);
                    });
                }
			}
		}
		else if (!initAssetsComplete) {
			if (GlobalVars.isWorldFinishedPopulating) {
				WinMgr winMgr = WinMgr.GetInstance();
				winMgr.SetLoadingWinActive(false);
				winMgr.SetLoadingGlobeWinActive(false);
			}

            WinMgr.GetInstance().ShowSecondaryLoadingBar(1f);

            PrintProfiler.EndNamedSample(ref initAssetsSample);

			initAssetsComplete = true;
			m_inAssetBundleDownloadingBufferTime = false;
		}

        // Soft prompts are checked on every call, paused or not; they appear only once the world
        // is populated and the player is at the peaceful home.
        PromptSoftly();
    }

    /// <summary>
    /// Merges each request into one pending prompt: gates are added or updated with new sizes, the
    /// callback is stored once, and the popup is shown again only when a gate or size changed, so
    /// repeated calls with the same sizes do not stack popups. While the blackout overlay is active
    /// the request is dropped unrecorded; BundleSyncTick asks again on later calls while the gate
    /// stays unapproved.
    /// </summary>
    void HardPromptForDownload(Dictionary<DownloadGate, long> gates, Action onComplete) {
        if (blackout.activeSelf) { return; }

        var changed = false;
        if (promptingGates == null) {
            promptingGates = new Dictionary<DownloadGate, long>(gates);
            promptingCallbacks = new List<Action>();
            promptingCallbacks.Add(onComplete);
            changed = true;
        }
        else {
            foreach (var pair in gates) {
                // if gate is in there, but the size is different
                if (promptingGates.ContainsKey(pair.Key) && promptingGates[pair.Key] != pair.Value) {
                    promptingGates[pair.Key] = pair.Value;
                    changed = true;
                }
                // gate is not already being prompted for
                else if (! promptingGates.ContainsKey(pair.Key)) {
                    promptingGates.Add(pair.Key, pair.Value);
                    changed = true;
                }
            }
            if (!promptingCallbacks.Contains(onComplete)) { promptingCallbacks.Add(onComplete); }
        }

        if (changed) {
            // The total covers every pending gate, not just this call's; e.g. 25,500,000 bytes
            // becomes 25.5 (decimal megabytes) at one decimal place. Yes runs every stored
            // callback.
            long total = 0;
            foreach (var pair in promptingGates) { total += pair.Value; }
            var header = miscMessagesMgr.GetWithLoc("additional_download_title");
            var mbTotal = total / (1000f * 1000f);
            var body = miscMessagesMgr.GetWithLoc("additional_download_body", NumericFormatter.ToDelimitedString(mbTotal, 1));
            WinMgr.GetInstance().ShowYesNoPopup(header, body, () => { foreach (var callback in promptingCallbacks) { callback.Invoke(); } }, OnDenyHardPrompt);
        }
    }

    /// <summary>
    /// Declining a required download leaves no way forward: both the button and closing the popup
    /// soft-reset the game.
    /// </summary>
    void OnDenyHardPrompt() {
        WinMgr.GetInstance().ShowOkClosePopup(string.Empty, miscMessagesMgr.GetWithLoc("additional_download_denied"), SoftReset, miscMessagesMgr.GetWithLoc("additional_download_denied_button"), SoftReset);
    }

    /// <summary>
    /// At most one soft prompt opens per call: the off_rails branches return, and the event and
    /// preload branches exclude each other. Off-rails prompts need no current rail or a whitelisted
    /// one, while event and preload prompts need no current rail at all. Each prompt sets its
    /// havePrompted flag, which stops its ShouldPromptFor check from passing again.
    /// </summary>
    void PromptSoftly() {
        if (GlobalVars.isWorldFinishedPopulating && IsAtPeacefulHome()) {
            // offRails + preload
            if (ShouldPromptForPreload() && ShouldPromptForOffRails()) {
                if (string.IsNullOrEmpty(RailsMgr.Instance.RailId) || RailsMgr.SoftPromptWhiteList.Contains(RailsMgr.Instance.RailId)) {
                    var total = BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.preload) + BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.off_rails);
                    var mbBody = total / (1000f * 1000f);
                    var body = miscMessagesMgr.GetWithLoc("additional_download_soft_body", NumericFormatter.ToDelimitedString(mbBody, 1));
                    // The combined window is tagged as preload, and confirming it grants both
                    // gates.
                    WinMgr.GetInstance().ShowDownloadBundleWin().Setup(body, OnConfirmOffRailsPreload, OnDenySoftPrompt, DownloadGate.preload);
                    havePromptedForPreload = true;
                    havePromptedForOffRails = true;
                    return;
                }
            }
            // just off rails
            if (ShouldPromptForOffRails()) {
                if (string.IsNullOrEmpty(RailsMgr.Instance.RailId) || RailsMgr.SoftPromptWhiteList.Contains(RailsMgr.Instance.RailId)) {
                    var total = BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.off_rails);
                    var mbBody = total / (1000f * 1000f);
                    var body = miscMessagesMgr.GetWithLoc("additional_download_soft_body", NumericFormatter.ToDelimitedString(mbBody, 1));
                    WinMgr.GetInstance().ShowDownloadBundleWin().Setup(body, OnConfirmOffRails, OnDenySoftPrompt, DownloadGate.off_rails);
                    havePromptedForOffRails = true;
                    return;
                }
            }
			if (ShouldPromptForEvent() && string.IsNullOrEmpty(RailsMgr.Instance.RailId)) {
				// The size is the sum of both splash managers' downloads. The checkbox value goes
				// to OnConfirmEvent or to the bool OnDenySoftPrompt, and both store it on the
				// player.
				var total = EventSplashManager.GetDownloadSize() + PromoSplashManager.GetDownloadSize();
				var mbBody = total / (1000f * 1000f);
				var body = miscMessagesMgr.GetWithLoc("additional_download_soft_body", NumericFormatter.ToDelimitedString(mbBody, 1));
				var buttonLabel = miscMessagesMgr.GetWithLoc("additional_download_soft_check");
				WinMgr.GetInstance().ShowDownloadBundleWin().SetupWithCheckbox(body, buttonLabel, OnConfirmEvent, OnDenySoftPrompt, DownloadGate.event_loc);
				havePromptedForEvent = true;
			}
			// just preload
			else if (ShouldPromptForPreload() && string.IsNullOrEmpty(RailsMgr.Instance.RailId)) {
				var total = BundleMgr.GetDownloadSize(BundleConfig.LoadingGate.preload);
				var mbBody = total / (1000f * 1000f);
				var body = miscMessagesMgr.GetWithLoc("additional_download_soft_body", NumericFormatter.ToDelimitedString(mbBody, 1));
				WinMgr.GetInstance().ShowDownloadBundleWin().Setup(body, OnConfirmPreload, OnDenySoftPrompt, DownloadGate.preload);
				havePromptedForPreload = true;
			}
        }
    }

    void OnConfirmPreload() {
        ChangePermission(DownloadGate.preload, true);
        WinMgr.GetInstance().HideDownloadBundleWin();
    }
    /// <summary>
    /// Used by windows without a checkbox; it leaves permissions unchanged, and the havePrompted
    /// flags keep the same prompt from returning.
    /// </summary>
    void OnDenySoftPrompt() {
        WinMgr.GetInstance().HideDownloadBundleWin();
    }
    void OnConfirmOffRails() {
        ChangePermission(DownloadGate.off_rails, true);
        WinMgr.GetInstance().HideDownloadBundleWin();
    }
    void OnConfirmOffRailsPreload() {
        ChangePermission(DownloadGate.off_rails, true);
        ChangePermission(DownloadGate.preload, true);
        WinMgr.GetInstance().HideDownloadBundleWin();
    }
    /// <summary>
    /// Grants event_loc for now, then overwrites whatever ChangePermission saved on the player with
    /// the checkbox value, so the stored setting always ends up equal to check.
    /// </summary>
    void OnConfirmEvent(bool check) {
        ChangePermission(DownloadGate.event_loc, true);
		player.SetEventLocBundlesPermission(check);
        WinMgr.GetInstance().HideDownloadBundleWin();
    }
    /// <summary>
    /// Stores the checkbox value on the player even though the download is declined.
    /// </summary>
    void OnDenySoftPrompt(bool check) {
        player.SetEventLocBundlesPermission(check);
        WinMgr.GetInstance().HideDownloadBundleWin();
    }

	/// <summary>
	/// Two popups can result: the connectivity check calls back and shows a connection error when
	/// offline, while the bundle error popup below is shown immediately in every case. Every retry
	/// path is a soft reset.
	/// </summary>
	private void OnAssetBundlesFailed(Exception exception) {
        GlobalVars.isInAssetBundleFailure = true;

        Util.HasInternetConnection(delegate (bool hasConnection) {
            if (!hasConnection) {
                var headerKey = "error_connection_title";
                var header = miscMessagesMgr.GetWithLoc(headerKey);

                var bodyKey = "error_connection_body";
                var body = miscMessagesMgr.GetWithLoc(bodyKey) + "\n" + miscMessagesMgr.GetWithLoc("settings_win_player_id") + userId;

                var buttonKey = "action_try_again";
                var button = miscMessagesMgr.GetWithLoc(buttonKey);

                WinMgr.GetInstance().ShowConfirmPopup(header, body, SoftReset, button, null);
            }
        });

		// Detect disk full error codes (39 or 112)
		int hResult = Marshal.GetHRForException(exception);
		// HRESULTs keep the underlying error code in their low 16 bits, so the mask isolates it
		// for comparison with the disk-full codes.
		long nativeError = hResult & 0xFFFF;
		bool isOutOfDiskSpaceError = (nativeError == 39 || nativeError == 112);

		var reason = isOutOfDiskSpaceError
			? "OUT_OF_DISK_SPACE"
			: "FAILED_TO_DOWNLOAD_ASSET_BUNDLE"
		;

		if (isOutOfDiskSpaceError) {
			// Out of space

			string headerOutOfSpace = miscMessagesMgr.GetWithLoc("error_asset_bundle_title");
			string bodyOutOfSpace = miscMessagesMgr.GetWithLoc("error_asset_bundle_out_of_disk_space") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid;
			string button = miscMessagesMgr.GetWithLoc("action_try_again");
			WinMgr.GetInstance().ShowConfirmPopup(headerOutOfSpace, bodyOutOfSpace, SoftReset, button, null);
		}
		else {
			// Generic error

			string headerGenericError = miscMessagesMgr.GetWithLoc("error_asset_bundle_title");
			string bodyGenericError = miscMessagesMgr.GetWithLoc("error_asset_bundle_download_failed") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid;
			string button = miscMessagesMgr.GetWithLoc("action_try_again");
			WinMgr.GetInstance().ShowConfirmPopup(headerGenericError, bodyGenericError, SoftReset, button, null);
		}

		GlobalVars.inPersistenceError = true;

		// Integer division rounds memory down to a multiple of 50, e.g. 3071 becomes 3050; the
		// exception text supplies the stack trace.
		var str = string.Format("error={0}, cores={1}, memory={2}, stackTrace={3}", reason, SystemInfo.processorCount, SystemInfo.systemMemorySize/50 * 50, exception);
		DBG.Log(str, DBG.LogSeverity.ERROR);
		Analytics.GetEvent<ErrorEvent>().Error("asset_bundles_failed_to_sync", "OnAssetBundlesFailed", reason);
	}

	/// <summary>
	/// During a login keep the current player and models are kept; otherwise fresh objects are
	/// built for userId with the starting trophy rating.
	/// </summary>
	private void InitPlayer() {
		if (!isInLoginKeep) {
            player = new Player();
            player.id = new PlayerID();
            player.id.id = userId;

            pm = new PlayerModel();
            psm = new PlayerStatusModel();
			
			psm.rating = GlobalVars.PLAYER_STARTING_TROPHIES;

            player.SetPlayerStatusModel(psm);
        }
	}

	/// <summary>
	/// Off Android it returns true at once. On Android the first call starts the check and requests
	/// a key, and calls return false while input or the server is pending. A finished check that
	/// fails restarts with GetKey(true) and returns false, so true can only come from a later call.
	/// </summary>
	private bool AndroidWhiteListCheck() {
		if(Application.platform == RuntimePlatform.Android) {
			if(AndroidWhitelist.checker == null) {
				AndroidWhitelist.InitWhitelistCheck();
				AndroidWhitelist.checker.GetKey();
			}

			if(!AndroidWhitelist.checker.IsWhiteListCheckWaitingOnInput() && !AndroidWhitelist.checker.IsWaitingForServer()) {
				if(!AndroidWhitelist.checker.CheckIfWhitelisted()) {
					AndroidWhitelist.InitWhitelistCheck();
					AndroidWhitelist.checker.GetKey(true);
					return false;
				} else {
					return true;
				}
			}
		} else {
			return true;
		}

		return false;
	}

	/// <summary>
	/// On mobile it fetches the major version for the build's branch from the CDN in one blocking
	/// call and compares it with the local one. Only a strictly greater remote version blocks: the
	/// update screen is shown and OnComplete never runs, so startup stops there. Example: local 41
	/// with remote 42 forces the update, while remote 41 or 40 continues. Off mobile the check is
	/// skipped.
	/// </summary>
	private void InitVersioningSystem(Action OnComplete) {
		if (Util.IsMobileDevice()) {
			DBG.Log("Attempting load major version from s3", DBG.LogSeverity.INFO);
			Response response = CALLALIOTransferUtility.Download("configs/" + buildVersion.Branch + "/buildVersion.txt", null, CALLALIOTransferUtility.Server.CDN);
			if (response.Exception == null) {
				DBG.Log("Loaded major version from s3", DBG.LogSeverity.INFO);

				int s3MajorBuildVersion = 0;
				string s3MajorVersion = response.Body;

				Int32.TryParse(s3MajorVersion, out s3MajorBuildVersion);

				DBG.Log("Local version = " + buildVersion.VersionMajor + " S3 version = " + s3MajorBuildVersion, DBG.LogSeverity.INFO, DBG.Category.System);

				if (buildVersion.VersionMajor < s3MajorBuildVersion) {
					Analytics.GetEvent<ErrorEvent>().Error("client_outdated", "InitVersioningSystem", buildVersion.VersionMajor.ToString() );
					ShowAppUpdateScreen();
				} else {
					OnComplete();
				}
			} else {
				// A version that can't be had never forces an update, as a body that fails to parse.
				DBG.Log("Failed to load major version from s3 \n" + response.Exception, DBG.LogSeverity.INFO);
				OnComplete();
			}			
		} else {
			OnComplete();
		}
	}

	/// <summary>
	/// Away from the peaceful home the update is not shown; m_needToForceUpdate is set so play is
	/// not interrupted.
	/// </summary>
	public void SetNeedsUpdate() {
		if (IsAtPeacefulHome()) {
			ShowAppUpdateScreen();
		}
		else {
			m_needToForceUpdate = true;
		}
	}

	/// <summary>
	/// Stops the game, sets the requires-update flag and shows a native dialog linking to the
	/// platform's store page; every non-Android platform gets the iOS link.
	/// </summary>
	public void ShowAppUpdateScreen() {
		StopEverything();
		GlobalVars.isInRequiresAppUpdate = true;
		DBG.Log("Force app update", DBG.LogSeverity.INFO);

		string url;
		if(Application.platform == RuntimePlatform.Android) {
			url = miscMessagesMgr.GetWithLoc("url_app_android");
		} else {
			url = miscMessagesMgr.GetWithLoc("url_app_ios");
		}

		NativeServices.ShowNativeLinkDialog(miscMessagesMgr.GetWithLoc("app_update_title"),
											miscMessagesMgr.GetWithLoc("app_update_body"),
											miscMessagesMgr.GetWithLoc("app_update_action"),
											url);
	}
	
	/// <summary>
	/// Sets the same requires-update flag, so code gated on that flag treats an unauthorized device
	/// like an outdated build.
	/// </summary>
	public void ShowUnauthorizedDeviceScreen() {
		StopEverything();
		GlobalVars.isInRequiresAppUpdate = true;
		DBG.Log("Unauthorized device", DBG.LogSeverity.INFO);

		string url = miscMessagesMgr.GetWithLoc("url_unauthorized_device");

		NativeServices.ShowNativeLinkDialog(miscMessagesMgr.GetWithLoc("error_unauthorized_devices_title"),
											miscMessagesMgr.GetWithLoc("error_unauthorized_devices_body"),
											miscMessagesMgr.GetWithLoc("error_unauthorized_devices_action"),
											url);
	}

	/// <summary>
	/// The displayed flag blocks a second alert, and with it a second subscription of the handlers,
	/// until the first is dismissed. A non-empty server message becomes the body, and each text
	/// falls back to a fixed English string when its localized value is null or empty.
	/// </summary>
	public void ShowServerMaintenanceScreen(string message) {
		if( isMaintenanceViewDisplayed ) return;

		isMaintenanceViewDisplayed = true;

		string headerLabel = miscMessagesMgr.GetWithLoc("error_maintenance_title");
		if( headerLabel == null || headerLabel.Length == 0 ) {
			headerLabel = "Server Maintenance";
		}

		string body = message;
		if( body == null || body.Length == 0 ) {
			body = miscMessagesMgr.GetWithLoc("error_maintenance_body");
			if( body == null || body.Length == 0 ) {
				body = "Server maintenance underway, please try again later.";
			}
		}

		string buttonLabel = miscMessagesMgr.GetWithLoc("action_try_again");
		if( buttonLabel == null || buttonLabel.Length == 0 ) {
			buttonLabel = "Try Again";
		}

		EtceteraAndroidManager.alertButtonClickedEvent += ServerMaintenanceButtonClicked;
		EtceteraAndroidManager.alertCancelledEvent += ServerMaintenanceButtonCancel;
		EtceteraAndroid.showAlert(headerLabel, body, buttonLabel);
	}
	
	/// <summary>
	/// Cancelling is handled exactly like pressing the button.
	/// </summary>
	private void ServerMaintenanceButtonCancel() {
		ServerMaintenanceButtonClicked(null);
	}

	/// <summary>
	/// Unsubscribes first so the next alert starts with one handler of each kind. It then clears
	/// the soft-reset, world-initialization and player-loading flags before SoftReset, since
	/// LoadPlayer ends early while isLoadingPlayer or isInWorldInitialization is set.
	/// </summary>
	private void ServerMaintenanceButtonClicked(string buttonString) {
		EtceteraAndroidManager.alertButtonClickedEvent -= ServerMaintenanceButtonClicked;
		EtceteraAndroidManager.alertCancelledEvent -= ServerMaintenanceButtonCancel;
		
		isMaintenanceViewDisplayed = false;

		GlobalVars.isInSoftReset = false;
		GlobalVars.isInWorldInitialization = false;
		GlobalVars.isLoadingPlayer = false;
		SoftReset();
	}

	/// <summary>
	/// Quits only on an actual mobile device; elsewhere the call does nothing.
	/// </summary>
	public void CloseApplication() {
		if (Util.IsReallyMobileDevice()) {
			Application.Quit();
		}
	}
	
	/// <summary>
	/// Of the four low-end flags, only the fill-rate one is acted on here.
	/// </summary>
	private void  InitScalabilitySystem() {
		ScalabilityMgr.Init( GlobalVars.ApplicationMinSystemMemory, GlobalVars.ApplicationMinGPUMemory );

		bool lowEndSystem;
		bool lowEndSystemMemory;
		bool lowEndGPUMemory;
		bool lowEndGPUFillRate;
		
		ScalabilityMgr.GetLowEndDeviceState( out lowEndSystem, out lowEndSystemMemory, out lowEndGPUMemory, out lowEndGPUFillRate );
		
		if( lowEndGPUFillRate ) {
			AdjustForLowFillRate();
		}
	}

	public void StartCoroutine(Coroutine coroutine) {
		// A Coroutine already runs; this starts one on Main that waits for it.
		StartCoroutine(new object[] { coroutine }.GetEnumerator());
	}

	/// <summary>
	/// WaitForSeconds follows scaled time, so a timeScale of 0 holds OnComplete back.
	/// </summary>
	private IEnumerator _WaitSeconds(float time, Action OnComplete) {
		yield return new WaitForSeconds(time);
		OnComplete();
	}

	public List<EntityController> GetObjectsInSimulation() {
		return m_entitiesInSimulation;
	}

	public GameInputArbitrator inputHandler {
		get {
			return m_inputArbitrator;
		}
	}

	/// <summary>
	/// Reloads under the local default profile with userId -1 while isInLoginKeep is set, which
	/// makes InitPlayer and LoadPlayer keep the loaded world and rebuild only the player state.
	/// </summary>
	public void LoginAndKeepWorld() {
		isInLoginKeep = true;
		string name = "default";

		IOUtil.CreateOrLoadLocalProfile(name);

		userId = -1;
		loadDevStartingMap = false;
		ForceReload();
	}
	
	/// <summary>
	/// The deletion is started without waiting for its empty callback, then the new player state is
	/// inserted. Once that completes, the world is saved with persistence forced on for this one
	/// save and the previous setting restored, and only then does the login keep end and the world
	/// count as populated.
	/// </summary>
	private void PreparePlayerWithExistingWorld() {
		GlobalVars.isLoadingPlayer = false;

		//delete the player object since this player will be recreated.
        m_server.DeleteAllPlayerObjects(player.id, delegate() { });

        //insert the new player state.
        InsertNewPlayerState(delegate() {
            var prev = RailsMgr.Instance.persistenceEnabledThisStep;
            RailsMgr.Instance.persistenceEnabledThisStep = true;
            SaveWorld();
            RailsMgr.Instance.persistenceEnabledThisStep = prev;
            isInLoginKeep = false;
            GlobalVars.isWorldFinishedPopulating = true;
        });
    }
	
	/// <summary>
	/// Clearing the deep link after reporting keeps the same link from being sent again with a
	/// later login.
	/// </summary>
	private void SendLoginStats() {
		Analytics.GetEvent<LoginEvent>().Login(DeepLinkHandler.GetInstance().deepLinkUrl);
		DeepLinkHandler.GetInstance().deepLinkUrl = string.Empty;
		
		pm.UpdateConditional(ConditionalID.Login, 1, string.Empty);
		pm.UpdateConditional(ConditionalID.LastLogin, 1, string.Empty);

		pm.UpdateFulfillSessionAmount();
	}

	/// <summary>
	/// Reports the starting gem balance as an initial earn.
	/// </summary>
	private void SendNewPlayerStats() {
		int gemAmount = pm.GetTotalStat( TagEnum.GEMS );
		
		Analytics.Platform.EarnEvent("init", "resource", string.Empty, TagEnum.GEMS, gemAmount, gemAmount, 0, 0, 0, string.Empty, 0, 0, 1, gemAmount, 0);
		Analytics.Platform.UserEvent(TagEnum.change_language);
	}
	
	/// <summary>
	/// Terminal logins force a full reload; all others report the assigned uid and soft-reset.
	/// </summary>
	public void LoginByID(int id, bool notFromTerminal) {
		userId = id;
        AdMgr.InitPlayer(userId);
		loadDevStartingMap = false;

		if (notFromTerminal) {
			Analytics.Platform.UidAssignedEvent();
			SoftReset();
		}
		else {
			ForceReload();
		}
	}

    /// <summary>
    /// Coroutine. The first-time flow state is read from the saved model stats before waiting,
    /// because ShouldPauseForBundleDownload depends on PostFTUEAssetsRequired; a missing blob map
    /// or stat counts as not past it. Example: STAT_FTUE_INITIAL_FINISHED of 1 means past, 0 means
    /// not.
    /// </summary>
    IEnumerator LoadPlayer(int id, bool newUser, Dictionary<string, object> data) {
        Dictionary<string, object> blobs = null;
        object blobsObj;
        if(data.TryGetValue("blobs", out blobsObj))
            blobs = blobsObj as Dictionary<string, object>;

        bool pastFtue = false;
        if (blobs != null) {
            var modelData = GetBatchedBlobObject(blobs, Player.PlayerBlobType.Model) as Dictionary<string, object>;
            var stats = modelData["stats"] as Dictionary<string, object>;
            if (stats != null && stats.ContainsKey("STAT_FTUE_INITIAL_FINISHED")) {
                var finished = (int)stats["STAT_FTUE_INITIAL_FINISHED"];
                pastFtue = finished > 0;
            }
        }
        PostFTUEAssetsRequired = pastFtue;

        // Clearing initAssetsComplete here keeps the wait from passing on a stale true before
        // BundleSyncTick pauses; each yield return 0 waits one frame.
        if (! DisableAssetBundles && ShouldPauseForBundleDownload()) { initAssetsComplete = false; }
        while (!initAssetsComplete || !stuffNeedsHomeReady || !initLocComplete) {
            yield return 0;
        }

		using (new PrintProfileNamedScope("LoadPlayer")){
			WinMgr.GetInstance().StartLoadingBarStep("loadPlayer", LOADING_ESTIMATE_LOAD_PLAYER);
			
			ResetEverything();
			// A login keep keeps the current world, as ResetEverything does.
			if (!isInLoginKeep) {
				ResetForNewWorldLoad();
			}

			// Re-entry guard: a player load or world initialization already in progress ends this
			// coroutine.
			if (GlobalVars.isLoadingPlayer || GlobalVars.isInWorldInitialization) {
				yield break;
			}
			
			GlobalVars.isLoadingPlayer = true;
			if( Analytics.IsInProgress<LoadStepEvent>() ) {
				Analytics.GetEvent<LoadStepEvent>().PassStep("4_LoadingPlayer", false );
			}

			using (ScopeProfiler playerInitProfiler = new ScopeProfiler("PlayerInit", ProfileCategory.General)) {
				player.Init(id, data);
			}

			// Must follow player.Init, because the preload and event_loc grants are read from the
			// loaded player.
			GatherPermissions();

			initPlayerComplete = true;
			m_isPlayerLoaded = true;
			pm.id = player.id;
			IOUtil.WriteValueToLocalProfile("starting_map", player.id.name);
			// A failing check stops the game and ends the load before any world is prepared.
			if (FruitTreeVertexCheck()) {
				StopEverything();
				yield break;
			}
			
		    // Museum data is loaded only at the peaceful home, and both entries arrive as JSON
		    // strings.
		    if (GetInstance().IsAtPeacefulHome()) {
		        if (data.ContainsKey("museum")) {
					var museumData = Util.JsonDeserialize<object>((string)data["museum"]) as Dictionary<string, object>;
		            GetInstance().pm.sm.LoadMuseumData(museumData);
		        }
				if (data.ContainsKey("dailyMuseum")) {
					var dailyMuseumData = Util.JsonDeserialize<object>((string)data["dailyMuseum"]) as Dictionary<string, object>;
					GetInstance().pm.sm.LoadDailyMuseumData(dailyMuseumData);
				}
		    }

			// A login keep reuses the existing world; otherwise the saved blobs build it, or a
			// specific nation and age when one was requested, which is cleared below so later
			// loads use saved data.
			if (!isInLoginKeep) {
				if (m_specificNation == null) {
					using (ScopeProfiler preparePlayerWorldProfiler = new ScopeProfiler("PreparePlayerWorld", ProfileCategory.General)) {
						PreparePlayerWorld(blobs, newUser);
					}
				}
				else {
					using (ScopeProfiler preparePlayerAtSpecificAgeProfiler = new ScopeProfiler("PreparePlayerAtSpecificAge", ProfileCategory.General)) {
						PreparePlayerAtSpecificAge (m_specificAge, m_specificNation);
					}
				}
			}
			else {
				using (ScopeProfiler preparePlayerWithExistingWorld = new ScopeProfiler("PreparePlayerWithExistingWorld", ProfileCategory.General)) {
					PreparePlayerWithExistingWorld ();
				}
			}
			
			pm.SaveTreatyTimes();
			
			LoadAttackAndDefenseHistory( delegate() { } );

			m_specificNation = null;

			if(!GlobalVars.isUnderAttack) {
				using (ScopeProfiler playerSyncProfiler = new ScopeProfiler("PlayerSyncCallback", ProfileCategory.General)) {
					player.PlayerSyncCallback(data);
				}

			    var versionText = pid;
			    if (player != null) { versionText += " " + player.ServerIdString; }
			    WinMgr.GetInstance().loadinGlobeWin.versionLabel.text = versionText;
			}
			
			// A clan id of -1 means no alliance, so world war state is dropped instead of loaded.
			if (pm.GetClanId2() != -1) {
				worldWarMgr.ServerLoadData(null);
			} else {
				worldWarMgr.LeaveAlliance();	
			}

			if (WinMgr.GetInstance().IsInWorldWar()) {
				WinMgr.GetInstance().PrepareUIForDefaultPlay();
			}
			
			WinMgr.GetInstance().FinishLoadingBarStep("loadPlayer");
		}
    }

	/// <summary>
	/// The lists are cleared at once but refilled only when the server responds, so readers can see
	/// empty lists in between, and the dirty flag is cleared right away, not on completion. World
	/// war entries are skipped, entries where the player is neither attacker nor attackee are
	/// dropped, and comparing b to a sorts newest first.
	/// </summary>
	public void LoadAttackAndDefenseHistory(Action OnComplete) {
		m_filteredAttackHistory.Clear();
		m_filteredDefenseHistory.Clear();

		GetServer().LoadFullAttackHistory(GetInstance().player.id, delegate(List<AttackHistoryData> attackHistoryDatas) {
			foreach (var atkData in attackHistoryDatas) {
				if (atkData.isWorldWar) {
					continue;
				}
				if (atkData.attacker.id == GetInstance().pm.id.id) {
					m_filteredAttackHistory.Add(atkData);
				}
				else if (atkData.attackee.id == GetInstance().pm.id.id) {
					m_filteredDefenseHistory.Add(atkData);
				}
			}
			m_filteredAttackHistory.Sort(delegate (AttackHistoryData a, AttackHistoryData b) {
				return b.attackTime.CompareTo(a.attackTime);
			});
			m_filteredDefenseHistory.Sort(delegate (AttackHistoryData a, AttackHistoryData b) {
				return b.attackTime.CompareTo(a.attackTime);
			});
			OnComplete();
		});

		m_attackHistoryDirty = false;
	}

	/// <summary>
	/// Returns the live list, which the next LoadAttackAndDefenseHistory clears and refills.
	/// </summary>
	public List<AttackHistoryData> getPlayerAttackHistory() {
		return m_filteredAttackHistory;
	}
	
	public List<AttackHistoryData> getPlayerDefenseHistory() {
		return m_filteredDefenseHistory;
	}

	public bool IsAttackHistoryDirty() {
		return m_attackHistoryDirty;
	}
}
