using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Window manager on the scene object "WinMgr". Each window is built once from its prefab under
/// Resources "Prefabs/Windows/&lt;name&gt;" and parented to the UI root; Show… opens it (its
/// controller's Init runs on the first open), Hide… switches it off again. A window whose prefab
/// is missing is logged once and the call returns without it.
/// </summary>
public class WinMgr : MonoBehaviour
{
	public const string WINDOW_PREFAB_PATH = "Prefabs/Windows/";

	public const string HUD_WIN = "HudWin";
	public const string LOADING_WIN = "LoadingWin";
	public const string LOADING_GLOBE_WIN = "LoadingGlobeWin";
	public const string TERMINAL_WIN = "TerminalWin";
	public const string MAP_EDITOR_WIN = "MapEditorWin";
	public const string MARKET_WIN = "MarketWin";
	public const string TRAIN_NAV_WIN = "TrainNavWin";
	public const string RESOURCE_PURCHASE_WIN = "ResourcePurchaseWin";
	public const string LAYP_WIN = "LaypWin";
	public const string ACHIEVE_GOALS_WIN = "AchieveGoalsWin";
	public const string DOWNLOAD_BUNDLE_WIN = "DownloadBundleWin";
	public const string POPUP_WIN = "PopupWin";
	public const string AFK_WIN = "AfkWin";
	public const string SAVING_WIN = "SavingWin";
	public const string ACCOUNT_SYNC_WIN = "AccountSyncWin";
	public const string ARTIFACT_WIN = "ArtifactInventoryWin";
	public const string ARTIFACT_SELECT_WIN = "ArtifactSelectWin";
	public const string ARTIFACT_SWAP_WIN = "ArtifactSwapWin";
	public const string CRAFT_ARTIFACT_ANIM_WIN = "CraftArtifactAnimWin";
	public const string RESEARCH_CLAIM_WIN = "ResearchClaimWin";
	public const string VAULT_WIN = "VaultWin";
	public const string CHAT_WIN = "ChatWin";
	public const string CLAN_CHAT_NOTIF = "ClanChatNotif";
	public const string LEADERBOARD_WIN = "LeaderboardWin";
	public const string WORLD_WAR_WIN = "WorldWarWin";
	public const string PROMO_WIN = "PromoWin";
	public const string DAILY_VIDEO_WIN = "DailyVideoWin";
	public const string RETRAIN_ARMY_WIN = "RetrainArmyWin";

	public enum UIMode
	{
		InitialLogin,
		DefaultPlay,
		PVPAttack,
		CTWAttack,
		Replay,
		Visiting,
	}

	private static WinMgr m_instance;

	public GameObject UIRoot;
	public GameObject SafeUIRoot;
	public GameObject addCitizenButton;
	public GameObject addGemButton;
	public bool showCommandPostOverflowFTUE;
	public bool ShowAddButtons = true;

	private readonly Dictionary<string, GameObject> m_windows = new Dictionary<string, GameObject>();
	private readonly HashSet<string> m_missingPrefabs = new HashSet<string>();
	private readonly List<GameObject> m_openedWindows = new List<GameObject>();
	private readonly HashSet<string> m_initializedWindows = new HashSet<string>();
	private DownloadBundleWinController m_bareDownloadBundleWin;

	private float m_loadingBarTotal;
	private float m_loadingBarDone;
	private readonly Dictionary<string, float> m_loadingSteps = new Dictionary<string, float>();

	public static WinMgr GetInstance()
	{
		return m_instance;
	}

	public static void SetInstance(WinMgr winMgr)
	{
		m_instance = winMgr;
	}

	public void Init()
	{
		LoadToolTip();
	}

	#region Window registry

	/// <summary>
	/// Returns the window built from the named prefab, building it (inactive) on first use; null
	/// when the prefab is missing.
	/// </summary>
	private GameObject GetWin(string name)
	{
		GameObject win;
		if (m_windows.TryGetValue(name, out win) && win != null)
		{
			return win;
		}
		if (m_missingPrefabs.Contains(name))
		{
			return null;
		}
		GameObject prefab = Resources.Load<GameObject>(WINDOW_PREFAB_PATH + name);
		if (prefab == null)
		{
			m_missingPrefabs.Add(name);
			DBG.Log("[WinMgr] window prefab missing: " + WINDOW_PREFAB_PATH + name, DBG.LogSeverity.WARN);
			return null;
		}
		bool prefabActive = prefab.activeSelf;
		prefab.SetActive(false);
		win = UnityEngine.Object.Instantiate(prefab);
		prefab.SetActive(prefabActive);
		win.name = name;
		if (UIRoot != null)
		{
			win.transform.SetParent(UIRoot.transform, false);
		}
		m_windows[name] = win;
		return win;
	}

	private T GetWin<T>(string name) where T : Component
	{
		GameObject win = GetWin(name);
		return (win != null) ? win.GetComponent<T>() : null;
	}

	private bool HasWin(string name)
	{
		GameObject win;
		return m_windows.TryGetValue(name, out win) && win != null;
	}

	private bool IsWinActive(string name)
	{
		GameObject win;
		return m_windows.TryGetValue(name, out win) && win != null && win.activeSelf;
	}

	private void SetWinActive(string name, bool active)
	{
		GameObject win = active ? GetWin(name) : (HasWin(name) ? m_windows[name] : null);
		if (win != null)
		{
			win.SetActive(active);
		}
	}

	private void DestroyWin(string name)
	{
		GameObject win;
		m_initializedWindows.Remove(name);
		if (m_windows.TryGetValue(name, out win))
		{
			m_windows.Remove(name);
			if (win != null)
			{
				win.SetActive(false);
				UnityEngine.Object.Destroy(win);
			}
		}
	}

	/// <summary>
	/// Builds the window if needed, runs init on its controller the first time, and shows it; init
	/// runs first so the window's OnEnable finds it initialised.
	/// </summary>
	private T ShowWin<T>(string name, Action<T> init) where T : Component
	{
		T controller = GetWin<T>(name);
		if (controller == null)
		{
			return null;
		}
		if (m_initializedWindows.Add(name))
		{
			init(controller);
		}
		controller.gameObject.SetActive(true);
		return controller;
	}

	public void AddOpenedWindow(GameObject window)
	{
		if (!m_openedWindows.Contains(window))
		{
			m_openedWindows.Add(window);
		}
	}

	public void RemoveOpenedWindow(GameObject window)
	{
		m_openedWindows.Remove(window);
	}

	public bool IsAnyWindowOpen
	{
		get
		{
			m_openedWindows.RemoveAll(w => w == null);
			return m_openedWindows.Count > 0 || IsWinActive(POPUP_WIN) || IsWinActive(AFK_WIN);
		}
	}

	#endregion

	#region Scene windows

	public HudWinController hudWin
	{
		get { return GetWin<HudWinController>(HUD_WIN); }
	}

	public LoadingWinController loadingWin
	{
		get { return GetWin<LoadingWinController>(LOADING_WIN); }
	}

	public LoadingGlobeWinController loadinGlobeWin
	{
		get { return GetWin<LoadingGlobeWinController>(LOADING_GLOBE_WIN); }
	}

	public GameObject terminalWin
	{
		get { return GetWin(TERMINAL_WIN); }
	}

	public GameObject mapEditorWin
	{
		get { return GetWin(MAP_EDITOR_WIN); }
	}

	public GameObject marketWin
	{
		get { return GetWin(MARKET_WIN); }
	}

	public TrainNavWinController trainNavWin
	{
		get { return GetWin<TrainNavWinController>(TRAIN_NAV_WIN); }
	}

	public ResourcePurchaseWinController resourcePurchaseWin
	{
		get { return GetWin<ResourcePurchaseWinController>(RESOURCE_PURCHASE_WIN); }
	}

	public LaypWinController laypWin
	{
		get { return GetWin<LaypWinController>(LAYP_WIN); }
	}

	public AchieveGoalsWinController achieveGoalsWin
	{
		get { return GetWin<AchieveGoalsWinController>(ACHIEVE_GOALS_WIN); }
	}

	public DownloadBundleWinController DownloadBundleWin
	{
		get { return GetWin<DownloadBundleWinController>(DOWNLOAD_BUNDLE_WIN); }
	}

	public bool HasMarketWinBeenOpened()
	{
		return m_initializedWindows.Contains(MARKET_WIN);
	}

	public bool HasAcheiveGoalsWinBeenOpen()
	{
		return m_initializedWindows.Contains(ACHIEVE_GOALS_WIN);
	}

	public bool IsTrainNavWinActive() { return IsWinActive(TRAIN_NAV_WIN); }
	public bool IsResourcePurchaseWinActive() { return IsWinActive(RESOURCE_PURCHASE_WIN); }
	public bool IsDownloadBundleWinActive() { return IsWinActive(DOWNLOAD_BUNDLE_WIN); }
	public bool IsLoadingWinActive() { return IsWinActive(LOADING_WIN); }
	public bool IsAFKWinActive() { return IsWinActive(AFK_WIN); }
	public bool IsChatOpen() { return IsWinActive(CHAT_WIN); }
	public bool IsPromoWinActive() { return IsWinActive(PROMO_WIN); }
	public bool IsDailyVideoWinActive() { return IsWinActive(DAILY_VIDEO_WIN); }
	public bool IsRetrainArmyWinActive() { return IsWinActive(RETRAIN_ARMY_WIN); }
	public bool IsWorldWarActive() { return IsWinActive(WORLD_WAR_WIN); }

	/// <summary>
	/// The UI stays in world war from the world-war window's opening, through attacks and visits
	/// that hide it, until PrepareUIForDefaultPlay closes it.
	/// </summary>
	public bool IsInWorldWar()
	{
		return HasWin(WORLD_WAR_WIN);
	}

	public void HideWorldWar() { SetWinActive(WORLD_WAR_WIN, false); }
	public void HideChatWin() { SetWinActive(CHAT_WIN, false); }
	public void HideLeaderboard() { SetWinActive(LEADERBOARD_WIN, false); }
	public void HideAfkWin() { SetWinActive(AFK_WIN, false); }
	public void HideDownloadBundleWin() { SetWinActive(DOWNLOAD_BUNDLE_WIN, false); }
	public void HideAccountSyncWin() { SetWinActive(ACCOUNT_SYNC_WIN, false); }
	public void HideAchieveGoalsWin() { SetWinActive(ACHIEVE_GOALS_WIN, false); }
	public void HideArtifactWin() { SetWinActive(ARTIFACT_WIN, false); }
	public void HideArtifactSelectWin() { SetWinActive(ARTIFACT_SELECT_WIN, false); }
	public void HideArtifactSwapWin() { SetWinActive(ARTIFACT_SWAP_WIN, false); }
	public void HideCraftArtifactAnimWin() { SetWinActive(CRAFT_ARTIFACT_ANIM_WIN, false); }
	public void HideResearchClaim() { SetWinActive(RESEARCH_CLAIM_WIN, false); }
	public void HideVaultWin() { SetWinActive(VAULT_WIN, false); }

	public void HideAndResetUnseenClanChatNotifcation()
	{
		SetWinActive(CLAN_CHAT_NOTIF, false);
	}

	public void SetLoadingWinActive(bool active)
	{
		SetLoadingWin(active, true);
	}

	/// <summary>
	/// At game start the loading window hides its HiddenPanel, so the globe behind it shows and
	/// the globe's enter animation ends the loading.
	/// </summary>
	public void SetLoadingWinActiveGameStart(bool active)
	{
		SetLoadingWin(active, false);
	}

	private void SetLoadingWin(bool active, bool hiddenPanel)
	{
		LoadingWinController win = loadingWin;
		if (win == null)
		{
			return;
		}
		if (active)
		{
			Transform panel = win.transform.Find("HiddenPanel");
			if (panel != null)
			{
				panel.gameObject.SetActive(hiddenPanel);
			}
			win.SetProgress(LoadingProgress());
		}
		win.gameObject.SetActive(active);
	}

	public void SetLoadingGlobeWinActive(bool active)
	{
		SetWinActive(LOADING_GLOBE_WIN, active);
	}

	#endregion

	#region Windows with an entry

	public void ShowAccountSyncWin(int userId, string name, string alliance, int age, int medals)
	{
		AccountSyncWinController win = ShowWin<AccountSyncWinController>(ACCOUNT_SYNC_WIN, w => w.Init());
		if (win != null)
		{
			win.DisplayGameFiles(userId, name, alliance, age, medals);
		}
	}

	public void ShowAchieveGoalsWin()
	{
		ShowWin<AchieveGoalsWinController>(ACHIEVE_GOALS_WIN, w => w.questWin.Init());
	}

	public void ShowArtifactWin(ArtifactCategory category, MuseumWing museumWing)
	{
		ArtifactInventoryWinController win = ShowWin<ArtifactInventoryWinController>(ARTIFACT_WIN, w => w.Init());
		if (win != null)
		{
			win.Show(category, museumWing);
		}
	}

	public void ShowArtifactSelectWin(Artifact original, ArtifactCategory category, MuseumWing museumWing, Action<Artifact> onComplete)
	{
		ArtifactSelectWinController win = ShowWin<ArtifactSelectWinController>(ARTIFACT_SELECT_WIN, w => w.Init());
		if (win != null)
		{
			win.Show(original, category, museumWing, onComplete);
		}
	}

	public void ShowArtifactSwapWin(Artifact original, ArtifactCategory category, MuseumWing museumWing, Action<Artifact> onComplete)
	{
		ArtifactSwapWinController win = ShowWin<ArtifactSwapWinController>(ARTIFACT_SWAP_WIN, w => w.Init());
		if (win != null)
		{
			win.Show(original, category, museumWing, onComplete);
		}
	}

	/// <summary>
	/// Crafting reveals the artifacts with the intro animation first; the window closes after the
	/// last one.
	/// </summary>
	public void ShowCraftArtifactAnimWin(List<Artifact> artifacts, Action onComplete)
	{
		ShowArtifactAnim(artifacts, onComplete, true);
	}

	/// <summary>
	/// An upgrade celebration shows the artifacts' quality animations; withIntro plays the craft
	/// intro before them.
	/// </summary>
	public void ShowUpgradeArtifactAnimWin(List<Artifact> artifacts, bool withIntro)
	{
		ShowArtifactAnim(artifacts, null, withIntro);
	}

	private void ShowArtifactAnim(List<Artifact> artifacts, Action onComplete, bool withIntro)
	{
		if (artifacts == null || artifacts.Count == 0)
		{
			return;
		}
		CraftArtifactAnimWinController win = ShowWin<CraftArtifactAnimWinController>(CRAFT_ARTIFACT_ANIM_WIN, w => w.Init());
		if (win == null)
		{
			return;
		}
		win.ShowMultiple(new List<Artifact>(artifacts), () =>
		{
			HideCraftArtifactAnimWin();
			if (onComplete != null)
			{
				onComplete();
			}
		}, withIntro);
	}

	/// <summary>
	/// Opens the research claim window and runs setup on it, e.g.
	/// ShowResearchClaim(w =&gt; w.SetupTroop(type, level, onContinue)).
	/// </summary>
	public void ShowResearchClaim(Action<ResearchClaimWinController> setup)
	{
		ResearchClaimWinController win = ShowWin<ResearchClaimWinController>(RESEARCH_CLAIM_WIN, w => w.Init());
		if (win != null)
		{
			setup(win);
		}
	}

	/// <summary>
	/// With its prefab missing, the prompt goes to a bare controller that only logs it, so the
	/// caller's Setup still runs.
	/// </summary>
	public DownloadBundleWinController ShowDownloadBundleWin()
	{
		SetWinActive(DOWNLOAD_BUNDLE_WIN, true);
		DownloadBundleWinController win = DownloadBundleWin;
		if (win == null)
		{
			if (m_bareDownloadBundleWin == null)
			{
				GameObject bare = new GameObject(DOWNLOAD_BUNDLE_WIN);
				bare.SetActive(false);
				m_bareDownloadBundleWin = bare.AddComponent<DownloadBundleWinController>();
			}
			win = m_bareDownloadBundleWin;
		}
		return win;
	}

	public void ShowVaultWin(EntityController vault)
	{
		VaultWinController win = ShowWin<VaultWinController>(VAULT_WIN, w => w.Init());
		if (win != null)
		{
			win.Show(vault);
		}
	}

	/// <summary>
	/// Offers the missing amount for gems at the buyout rate: ok pays the gems, adds the resource
	/// (its paid part counted) and runs onBought; with too few gems ok only says so; cancel changes
	/// nothing.
	/// </summary>
	public void ShowResourceBuyPopup(int amount, TagEnum resource, string source, string sourceId, int sourceLevel, Action onBought)
	{
		DBG.Log("[WinMgr] resource buy popup: " + amount + " " + resource + " for " + source + " " + sourceId + " level " + sourceLevel);
		MiscMessageMgr loc = Main.GetInstance().miscMessagesMgr;
		int gems = BuyoutCalculator.ConvertResourcesToBaselineCostGems(resource, amount);
		string body = string.Format(loc.GetWithLoc("resource_buy_body"), amount.ToDelimitedString() + UIMarkup.GetResourceTextIcon(resource), gems.ToDelimitedString() + UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
		ShowOkCancelPopup(loc.GetWithLoc("resource_buy_title"), body, () =>
		{
			PlayerModel pm = Main.GetInstance().pm;
			if (pm.GetTotalStat(TagEnum.GEMS) < gems)
			{
				ShowConfirmPopup(loc.GetWithLoc("resource_buy_title"), loc.GetWithLoc("resource_buy_no_gems"), null, loc.GetWithLoc("popup_ok"));
				return;
			}
			Main.GetInstance().IncrementPaidResourceTotal(resource, gems, amount);
			pm.SimSubtract(TagEnum.GEMS, gems);
			pm.SimAdd(resource, amount);
			onBought();
		}, null);
	}

	public void TryAllianceLevelUpWin()
	{
		DBG.Log("[WinMgr] no alliance level-up to show");
	}

	public void OpenOfferWall()
	{
		DBG.Log("[WinMgr] the offer wall has no provider on this platform", DBG.LogSeverity.WARN);
	}

	public void SendReplayMessage(AttackHistoryData ahd, string replayVersion)
	{
		DBG.Log("[WinMgr] replay shared to chat: " + ahd.replayUrl + " version " + replayVersion);
		Main.GetInstance().pm.cm.PostMessage(Newtonsoft.Json.JsonConvert.SerializeObject(ahd));
	}

	#endregion

	#region Popups

	/// <summary>
	/// Shows the popup window with its texts and actions; with its prefab missing, the popup's
	/// texts are logged instead.
	/// </summary>
	private PopupWinController ShowPopup(string name, string title, string body, Action onOk, string okLabel, Action onCancel, string cancelLabel, Action onClose)
	{
		PopupWinController popup = GetWin<PopupWinController>(name);
		if (popup == null)
		{
			DBG.Log("[WinMgr] " + name + " not shown: " + title + ": " + body, DBG.LogSeverity.WARN);
			return null;
		}
		popup.gameObject.SetActive(true);
		popup.Setup(title, body, onOk, okLabel, onCancel, cancelLabel, onClose);
		return popup;
	}

	/// <summary>
	/// The popup currently up, or null.
	/// </summary>
	public PopupWinController GetOpenPopup()
	{
		return IsWinActive(POPUP_WIN) ? GetWin<PopupWinController>(POPUP_WIN) : null;
	}

	public void ShowConfirmPopup(string title, string body, Action onOk, string okLabel, Action onClose = null)
	{
		ShowPopup(POPUP_WIN, title, body, onOk, okLabel, null, null, onClose);
	}

	/// <summary>
	/// onUpdate runs every frame while the popup is up, e.g. to count down in its body.
	/// </summary>
	public void ShowConfirmPopupWithUpdate(string title, Action<PopupWinController> onUpdate, Action onOk, string okLabel)
	{
		PopupWinController popup = ShowPopup(POPUP_WIN, title, string.Empty, onOk, okLabel, null, null, null);
		if (popup != null)
		{
			popup.SetOnUpdate(onUpdate);
		}
	}

	public void ShowYesNoPopup(string title, string body, Action onYes, Action onNo = null)
	{
		ShowGenericPopup(title, body, onYes, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_yes"), onNo, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_no"));
	}

	public void ShowOkCancelPopup(string title, string body, Action onOk, Action onCancel)
	{
		ShowGenericPopup(title, body, onOk, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"), onCancel, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel"));
	}

	public void ShowOkClosePopup(string title, string body, Action onOk, string okLabel, Action onClose)
	{
		ShowPopup(POPUP_WIN, title, body, onOk, okLabel, null, null, onClose);
	}

	/// <summary>
	/// Closing the popup counts as cancel.
	/// </summary>
	public void ShowGenericPopup(string title, string body, Action onOk, string okLabel, Action onCancel, string cancelLabel)
	{
		ShowPopup(POPUP_WIN, title, body, onOk, okLabel, onCancel, cancelLabel, onCancel);
	}

	/// <summary>
	/// The AFK check: the popup shows the captcha text and hands what the player enters to onEntry
	/// (its entryLabel, sent with ok).
	/// </summary>
	public void ShowAFKPopup(string text, Action<string> onEntry)
	{
		PopupWinController popup = ShowPopup(AFK_WIN, string.Empty, text, null, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"), null, null, null);
		if (popup != null)
		{
			popup.SetOnEntry(onEntry);
		}
	}

	public void ShowSavingAnimation()
	{
		SetWinActive(SAVING_WIN, true);
	}

	public void HideSavingAnimation()
	{
		SetWinActive(SAVING_WIN, false);
	}

	#endregion

	#region Loading bar

	/// <summary>
	/// Starts a loading run whose steps add up to totalWeight; a step already started counts in
	/// the new run when it finishes.
	/// </summary>
	public void RegisterLoadingBar(float totalWeight)
	{
		m_loadingBarTotal = totalWeight;
		m_loadingBarDone = 0f;
		UpdateLoadingBar();
	}

	public void StartLoadingBarStep(string step, float weight = 1f)
	{
		m_loadingSteps[step] = weight;
	}

	public void FinishLoadingBarStep(string step)
	{
		float weight;
		if (!m_loadingSteps.TryGetValue(step, out weight))
		{
			return;
		}
		m_loadingSteps.Remove(step);
		m_loadingBarDone += weight;
		UpdateLoadingBar();
	}

	private float LoadingProgress()
	{
		return (m_loadingBarTotal > 0f) ? Mathf.Clamp01(m_loadingBarDone / m_loadingBarTotal) : 0f;
	}

	private void UpdateLoadingBar()
	{
		if (HasWin(LOADING_WIN))
		{
			loadingWin.SetProgress(LoadingProgress());
		}
	}

	public void ShowSecondaryLoadingBar(float progress)
	{
		LoadingWinController win = loadingWin;
		if (win != null)
		{
			win.SetSecondaryProgress(progress);
		}
	}

	public void LoadToolTip()
	{
		LoadingWinController win = loadingWin;
		if (win != null && Main.GetInstance().flavorText != null)
		{
			win.SetTooltip(Main.GetInstance().flavorText.GetRandomTip());
		}
	}

	/// <summary>
	/// Retries the window prefabs that were missing, once the late asset bundles are in.
	/// </summary>
	public void RetryLoadingDependencies()
	{
		m_missingPrefabs.Clear();
	}

	#endregion

	#region UI modes and resets

	private void SetUIMode(UIMode mode)
	{
		HudWinController hud = hudWin;
		if (hud != null)
		{
			hud.gameObject.SetActive(mode == UIMode.DefaultPlay);
		}
	}

	public void PrepareUIForInitialLogin()
	{
		SetUIMode(UIMode.InitialLogin);
	}

	public void PrepareUIForDefaultPlay()
	{
		DestroyWin(WORLD_WAR_WIN);
		SetUIMode(UIMode.DefaultPlay);
	}

	public void PrepareUIForPVPAttack()
	{
		CloseUIs(false, false);
		SetUIMode(UIMode.PVPAttack);
	}

	public void PrepareUIForCTWAttack()
	{
		CloseUIs(false, false);
		SetUIMode(UIMode.CTWAttack);
	}

	public void PrepareUIForReplay(BattleConfig battleConfig)
	{
		CloseUIs(false, false);
		SetUIMode(UIMode.Replay);
	}

	public void PrepareUIForVisiting()
	{
		CloseUIs(false, false);
		SetUIMode(UIMode.Visiting);
	}

	/// <summary>
	/// Closes the opened windows; forceClose also closes the popups, and forceCloseRails the
	/// windows the rails (tutorial) keep open.
	/// </summary>
	public void CloseUIs(bool forceClose, bool forceCloseRails)
	{
		bool railsRunning = RailsMgr.Instance != null && RailsMgr.Instance.IsEnabled();
		if (!railsRunning || forceCloseRails)
		{
			foreach (GameObject win in new List<GameObject>(m_openedWindows))
			{
				if (win != null)
				{
					win.SetActive(false);
				}
			}
			m_openedWindows.Clear();
		}
		if (forceClose)
		{
			SetWinActive(POPUP_WIN, false);
			SetWinActive(AFK_WIN, false);
		}
	}

	/// <summary>
	/// Stops the windows' initialisations still running (the goals window builds its list over
	/// several frames).
	/// </summary>
	public void CancelAllCoroutineInit()
	{
		AchieveGoalsWinController goals = HasWin(ACHIEVE_GOALS_WIN) ? achieveGoalsWin : null;
		if (goals != null && goals.questWin != null && goals.questWin.IsInitializing())
		{
			goals.questWin.CancelInitializing();
		}
	}

	public void OnSoftReset()
	{
		CloseUIs(true, true);
		HideSavingAnimation();
		HideDownloadBundleWin();
	}

	public void Reset()
	{
		m_openedWindows.Clear();
		m_loadingSteps.Clear();
		m_loadingBarDone = 0f;
	}

	/// <summary>
	/// Destroys every built window except the standing ones (HUD, loading screens, terminal), which
	/// stay through the reload.
	/// </summary>
	public void DestroyAll()
	{
		foreach (string name in new List<string>(m_windows.Keys))
		{
			if (name != LOADING_WIN && name != LOADING_GLOBE_WIN && name != HUD_WIN && name != TERMINAL_WIN)
			{
				DestroyWin(name);
			}
		}
		m_openedWindows.Clear();
	}

	#endregion

	/// <summary>
	/// Snaps the sprite to its pixel size times percent. There is no atlas here, so a sprite's
	/// pixel size is its unit scale.
	/// </summary>
	public static void MakePixelPerfectTimesPercent(UISprite sprite, float percent)
	{
		if (sprite == null)
		{
			return;
		}
		Vector3 scale = sprite.transform.localScale;
		sprite.transform.localScale = new Vector3(percent, percent, scale.z);
	}
}
