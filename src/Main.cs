/*
 * Main is the central MonoBehaviour: it holds game-wide settings, manager references and layer
 * constants, and it drives startup. StartInit runs the one-time setup steps in a fixed order and
 * ends in StartRepeatInit. StartRepeatInit checks for an internet connection and either starts
 * RepeatInit or shows a retry popup that re-enters with the soft splash. RepeatInit may hold a
 * debug interrupt window, then launches the init and tick coroutines side by side on
 * initCoroutines. Those coroutines coordinate only through shared bool flags such as
 * initChatComplete, stuffNeedsHomeReady and initAutoLoginDetectComplete. The splash and blackout
 * methods form a two-stage soft-to-hard splash handoff that ends in DisableBlackout.
 */
using com.adjust.sdk;
using Ionic.Zlib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;

public partial class Main : MonoBehaviour
{
	private const uint XOR1 = 3933639100u;

	private const uint XOR2 = 844413932u;

	private AudioSource jingleAudioSource;

	public bool ForceDisableAudio;

	public bool DisableAssetBundles;

	public bool DisableLocalArt;

	public bool PostFTUEAssetsRequired = true;

	private int currentLoadSequence = -1;

	public bool disableXMLConfigDownload;

	public bool mobileDebug;

	public bool loadEntitiesDebug;

	public const int OBJECTS_LAYER = 18;

	public const float SPACINGFACTOR = 2f;

	public const float RANGE_RADIUS_GRAPHIC = 3.5f;

	public const int PATHFINDING_GRID_SIZE = 60;

	/// <summary>
	/// Per-step loading-bar estimates, passed with a step name to StartLoadingBarStep.
	/// </summary>
	public const float LOADING_ESTIMATE_PING_TIME = 1f;

	public const float LOADING_ESTIMATE_DEBUG_INTERRUPT = 2f;

	public const float LOADING_ESTIMATE_LOGIN_TIME = 4f;

	public const float LOADING_ESTIMATE_CONFIG_TIME = 4f;

	public const float LOADING_ESTIMATE_INIT_OTHER = 4f;

	public const float LOADING_ESTIMATE_WIN_CONTROLLER = 4f;

	public const float LOADING_ESTIMATE_LOAD_PLAYER = 4f;

	public const float LOADING_ESTIMATE_NEW_WORLD = 1f;

	/// <summary>
	/// Equals the sum of the step estimates: ping 1 + debug interrupt 2 + five steps of 4 + new
	/// world 1 = 24. StartRepeatInit registers the loading bar with this total, so change it
	/// whenever a step estimate changes.
	/// </summary>
	public const float LOADING_ESTIMATE_TOTAL_TIME = 24f;

	/// <summary>
	/// Depth values for world layers, ordered from 840 down to -200; Z_FOREST_LAYER and
	/// Z_OBJECT_LAYER share 400, so those layers sit at the same depth.
	/// </summary>
	public const float Z_BACKGROUNDLAYER = 840f;

	public const float Z_TERRAIN_LAYER = 820f;

	public const float Z_OUTERWORLD_LAYER = 800f;

	public const float Z_DECORATION_SPLAT_LAYER = 780f;

	public const float Z_BUILDING_SPLAT_LAYER = 760f;

	public const float Z_NO_TROOPS_ZONE_LAYER = 600f;

	public const float Z_OBJECT_SPLAT_LAYER = 520f;

	public const float Z_TOP_SPLAT_LAYER = 500f;

	public const float Z_FOOTPRINT_LAYER = 460f;

	public const float Z_SHADOW_LAYER = 450f;

	public const float Z_DUST_LAYER = 440f;

	public const float Z_OBJECT_SUB1_LAYER = 420f;

	public const float Z_FOREST_LAYER = 400f;

	public const float Z_OBJECT_LAYER = 400f;

	public const float Z_OBJECT_ADDON01_LAYER = 370f;

	public const float Z_OBJECT_ADDON02_LAYER = 330f;

	public const float Z_PROJECTILES_LAYER = 300f;

	public const float Z_AIR_SHADOW_LAYER = 200f;

	public const float Z_BUBBLE_TEXT_LAYER = 100f;

	public const float Z_PARTICLES_LAYER = 0f;

	public const float Z_AIR_OBJECT_LAYER = -40f;

	public const float Z_GLOBAL_MESSAGE_LAYER = -80f;

	public const float Z_HAS_BATTLE_DEBUG_LAYER = -200f;

	[SerializeField]
	private AudioClip elreVelJingle;

	[SerializeField]
	private AudioClip dominationsJingle;

		private const int FAKE_RANDOM = 123456789;

	/// <summary>
	/// Same interval as FIXED_UPDATE_TIME_MS in another unit (0.13 s = 130 ms); the two must change
	/// together.
	/// </summary>
	public const float FIXED_UPDATE_TIME = 0.13f;

	public const int FIXED_UPDATE_TIME_MS = 130;

	public bool runInBackground = true;

	public bool SoftResetOnResume = true;

	public bool TimeCheatProtection = true;

	public GameObject bg_container;

	public GameObject debugFPS;

	public string notificationId = string.Empty;

	public bool initialAutoLoginComplete;

	private List<AttackHistoryData> m_filteredAttackHistory = new List<AttackHistoryData>();

	private List<AttackHistoryData> m_filteredDefenseHistory = new List<AttackHistoryData>();

	public Vector3 worldOffset;

	public HealthBarMgr healthBarMgr;

	public TroopMgr troopMgr;

	public CampaignMgr campaignMgr;

	public BattleMgr battleMgr;

	public MiscMessageMgr miscMessagesMgr;

	public FlavorTextMgr flavorText;

	public WorldWarMgr worldWarMgr;

	public AdvisorModel advisorModel;

	private PrintProfileSample initAssetsSample;

	/// <summary>
	/// -1 means no user id is loaded; LoadUserId keeps -1 in dev-starting-map mode or when the
	/// profile has no stored id.
	/// </summary>
	private int userId = -1;

	private int m_fixedUpdateCount;

	private List<TroopRequest> m_troopRequests;

	private string m_lastLeagueSpriteName = string.Empty;

	private List<Bounds> m_delayedNavGridUpdates;

	[NonSerialized]
	public GameObject blackout;

	private UITexture m_splashTexture;

	private TweenAlpha m_splashTween;

	public Texture hardSplash;

	public Texture softSplash;

	public GameObject worldBody;

	public GameObject uiCamera;

	public GameObject wwCamera;

	public GameObject uiRoot;

	public GameObject safeUIRoot;

	public Adjust adjustObject;

	private const string m_adjustAndroidToken = "YOUR_ADJUST_ANDROID_APP_TOKEN";

	private const string m_adjustIOSToken = "YOUR_ADJUST_IOS_APP_TOKEN";

	private const string m_adjustAsiaToken = "YOUR_ADJUST_ASIA_APP_TOKEN";

	public bool InstantRetrainPending;

	private Dictionary<DownloadGate, bool> downloadPermissions;

	private bool havePromptedForPreload;

	private bool havePromptedForOffRails;

	private bool havePromptedForEvent;

	public SplashManager PromoSplashManager;

	public SplashManager EventSplashManager;

	public bool loadDevStartingMap;

	private bool initAutoLoginDetectComplete;

	private bool initChatComplete;

	private bool m_softReset;

	public bool isInDebugInterrupt;

	public bool isWaitingTerminalCommand;

	public bool hasBeenDebugInterrupted;

	private bool m_inAssetBundleDownloadingBufferTime;

	private float m_assetBundleDownloadingBufferTimeLeft;

	[SerializeField]
	private GameInputArbitrator m_inputArbitrator;

	private CameraHelper m_cameraInputHandler;

	private WWCameraHelper m_wwCameraInputHandler;

	public GameObject noTroopsZoneManager;

	public tk2DAnimMgr tk2DSpriteAnimMgr;

	public UIFont font;

	public static GameConfig gameConfig;

	private GameObject m_splashSprite;

	public bool m_configLoaded;

	private string m_uniqueDeviceId;

	private string currentLoadTimeStat;

	private double currentLoadTimeStart;

	private double previousFixedUpdateTime;

	private bool initSimulationComplete;

	private bool devLoginMode;

	private bool initAssetsComplete;

	public bool initLateAssetsComplete;

	private bool SplunkConfigSetting;

	private bool trackingPvpLoadTime;

	public InitCoroutines initCoroutines;

	public bool initConfigsComplete;

	public bool m_configsHaveBeenInitOnce;

	public TagQuery tagQuery;

	public bool[] m_saveBlobsDirty;

	public AoeManager aoeManager;

	public Texture debugWarningTex;

	public Texture debugErrorTex;

	public ReplayTester replayTester;

	private bool m_initOtherGameSystemsOnSoftResetRunning;

	private bool m_initOtherGameSystemsRunning;

	private bool controllerPrefabsReady;

	private bool m_initWinMgrRunning;

	private bool m_initWinControllerPrefabsRunning;

	public const string S3_BUCKET = "example-config-bucket";

	public const string S3_FOLDER = "configs";

	public const string SAVE_CONFIG_NAME = "xmlConfig.xml";

	private ServerNXMREST m_server;

	private const string TELRILIO_EVENTSYS_URL = "http://203.0.113.10";

	private const int TELRILIO_SERVER_VERSION = 2;

	private string TELRILIO_BUILD_HASH = "1";

	private const string TELRILIO_GAME_NAME_CALLALIO = "callalio";

	private const string TELRILIO_APP_VERSION = "1";

	private const string TELRILIO_CONFIG_VERSION = "2";

	private const int TELRILIO_3030DATA_VERSION = 89;

	public BuildVersion buildVersion;

	public DataVersion dataVersion;

	public World m_world;

	private Main.GamePlayState m_currentPlayState;

	public Player player;

	public PlayerModel pm;

	public PlayerStatusModel psm;

	public GameObject tilesets;

	public bool pathDebug;

	public bool gridDebug;

	private bool m_saveObjectsFlag;

	public bool newPlayer;

	private bool m_dirty;

	private static Main m_instance;

	public CitizenManager citizenManager;

	private List<EntityController> m_entitiesInSimulation;

	public TerminalHelper terminalHelper;

	/// <summary>
	/// Holds the login server time in encoded form; it is read and written only through the
	/// serverTimeAtLogin property.
	/// </summary>
	private static FuzzedLong fuzzedServerTime;

	private static double localTimeAtLogin;

	private static bool timeCheatingDetected;

	public int SoftResetCounter;

	public bool forceLogin;

	public PurchaseMgr m_purchaseMgr;

	private Replay m_replay;

	[NonSerialized]
	public MD5 m_md5;

	private bool m_needToForceUpdate;

	public string notificationRecipientId;

	public string notificationMessage;

	private bool m_attackHistoryDirty;

	private float m_lastIdleCheckTime;

	public byte[] integrityValue;

	public bool preserveLayoutsOfInsertedEntities;

	public bool initPurchasingComplete;

	public bool requestingPlayerSync;

	public bool initializedWorld;

	public bool initLocComplete;

	public bool initPlayerComplete;

	private Dictionary<DownloadGate, long> promptingGates;

	private List<Action> promptingCallbacks;

	private bool stuffNeedsHomeReady;

	private bool initWinMgrComplete;

	private bool isMaintenanceViewDisplayed;

	public bool initOneComplete;

	private bool isInLoginKeep;

	private List<string> homeObjectCache;

	private ISequence m_currentSequence;

	private int m_specificAge;

	private string m_specificNation;

	public DateTime qstart;

	private bool m_debugSavePlayerState;

	private bool m_restartFlag;

	private bool m_isRestarting;

	private double m_pauseStartTime;

	private bool m_triggerApplicationResumeLogic;

	private bool m_languageChange;

	Queue<EntityController> m_entitiesToAddQueue = new Queue<EntityController>();

	Queue<EntityController> m_entitiesToPostAddQueue = new Queue<EntityController>();

	private SpellMgr.CastSpellConfig m_queuedSpellToCast;

	private bool m_hasQueuedSpellCast;

	private List<EntityController> m_onSoftResetCallbackList;

	private static double m_timeSinceReplay;

	private static double m_originalBattleStartTime;

	private HashSet<EntityController> m_updateEntityQueue;

	private bool m_savePlayerModelFlag;

	private bool m_saveCampaignDataFlag;

	private bool m_doDeferSavePlayerState;

	private int m_deferSavePlayerStateCount;

	private float m_lastHarvestTime;

	private BattleConfig m_currentBattleConfig;

	private Action m_OnReplayComplete;

	private bool m_byPassBattleConsumptionHistory;

	private bool m_willSeeWarFTUE;

	public int gemModifier;

	private Dictionary<int, EntityController> m_entitiesByUniqueId;

	private List<EntityController> m_entitiesToRemove;

	private bool m_scheduledPlayerLevelUpRewards;

	private int lastSkippedFixedFrame;

	private bool m_isPlayerLoaded;

	private bool m_needsNationDisplayRefresh;

	private int previousCullingMask;

	private bool disabledCullingMask;

	private bool m_isCameraPaused;

	public bool GodMode => godMode;

	/// <summary>
	/// Built lazily: the first access runs InitSplashSprite, so callers can use this before any
	/// splash has played. The null check is on m_splashSprite, not on the texture itself.
	/// </summary>
	public UITexture splashTexture
	{
		get
		{
			if (m_splashSprite == null)
			{
				InitSplashSprite();
			}
			return m_splashTexture;
		}
	}

	/// <summary>
	/// Shares the same lazy InitSplashSprite path as splashTexture, so either accessor can create
	/// both objects.
	/// </summary>
	public TweenAlpha splashTween
	{
		get
		{
			if (m_splashSprite == null)
			{
				InitSplashSprite();
			}
			return m_splashTween;
		}
	}

	/// <summary>
	/// True only on a carrier data connection; both OTA and LAN are false when the network is
	/// unreachable.
	/// </summary>
	public bool OTA
	{
		get
		{
			return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
		}
	}

	public bool LAN
	{
		get
		{
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	public bool InCombatTest { get; set; }

	public GamePlayState State => m_currentPlayState;

	public ServerNXMREST GetServer()
	{
		return m_server;
	}

	public World GetWorld()
	{
		return m_world;
	}

	/// <summary>
	/// Stores the value as a FuzzedLong encoded with the shared mainCoefficients instead of a plain
	/// long. The getter decodes with the same coefficients, so both sides must use one coefficient
	/// set.
	/// </summary>
	private static long serverTimeAtLogin
	{
		get
		{
			return fuzzedServerTime.Get(ref mainCoefficients);
		}
		set
		{
			fuzzedServerTime = FuzzedLong.Create(ref mainCoefficients, value);
		}
	}

	public void SetTimeOffset(double time)
	{
		timeOffset = time;
	}

	/// <summary>
	/// Falls back to the current Unity stack trace when the exception carries none. It sends a
	/// "crash" analytics event with the exception's target site and type name, writes the message
	/// and trace to the console, and hands the message to Util.
	/// </summary>
	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
	{
		Exception exception = (Exception)args.ExceptionObject;
		string stackTrace = exception.StackTrace;
		if (string.IsNullOrEmpty(stackTrace))
		{
			stackTrace = StackTraceUtility.ExtractStackTrace();
		}
		Analytics.GetEvent<ErrorEvent>().Error("crash", Convert.ToString(exception.TargetSite), exception.GetType().Name);
		string message = "Exception: " + exception;
		Console.WriteLine(message);
		Console.WriteLine(stackTrace);
		Util.OnUnhandledException(message);
	}

	/// <summary>
	/// String form of userId, so it reads "-1" while no user is loaded.
	/// </summary>
	public string pid => userId.ToString();

	public int GetUserId()
	{
		return userId;
	}

	/// <summary>
	/// On a mobile device, or with auto_login set, this opens the last used profile and turns the
	/// dev starting map off. Otherwise loadDevStartingMap becomes true, which later makes
	/// LoadUserId keep -1 and InitAutoLoginDetect load the devStartingMap file. The language is set
	/// on both paths. StartInit must run this before LoadUserId, which reads loadDevStartingMap.
	/// </summary>
	private void LoadLocalProfile()
	{
		bool autoLogin = IOUtil.ReadBoolFromLocalProfileRoot("auto_login", defaultValue: false);
		if (Util.IsMobileDevice() || autoLogin)
		{
			string lastProfile = IOUtil.ReadValueFromLocalProfile("last_profile", Player.NO_PLAYER_NAME);
			IOUtil.CreateOrLoadLocalProfile(lastProfile);
			loadDevStartingMap = false;
		}
		else
		{
			loadDevStartingMap = true;
		}
		SetLanguage();
	}

	/// <summary>
	/// Adds up the bytes of the device id, for example bytes 65 and 66 give 131. In non-ship builds
	/// it returns 0 and never touches m_uniqueDeviceId, which StartInit only assigns in ship
	/// builds.
	/// </summary>
	public int GetDeviceIdByteSum()
	{
		int byteSum = 0;
		if (Util.IsShipBuild())
		{
			foreach (byte b in Extensions.ToBytes(m_uniqueDeviceId))
			{
				byteSum += b;
			}
		}
		return byteSum;
	}

	/// <summary>
	/// The stored id is keyed by server name, so m_server must already exist, which is why
	/// InitServer runs first. If a value exists under the older single-key profile entry, it is
	/// copied into the second store together with the device byte sum, and the id is then read back
	/// from that store with -1 as default. The copy happens on every call while the old entry
	/// exists. AdMgr is initialised even when the result is -1.
	/// </summary>
	private void LoadUserId()
	{
		if (!loadDevStartingMap)
		{
			int deviceIdByteSum = GetDeviceIdByteSum();
			if (IOUtil.HasIntValueInLocalProfile(m_server.GetServerName()))
			{
				int storedUserId = IOUtil.ReadIntValueFromLocalProfile(m_server.GetServerName(), -1);
				IOUtil.WriteIntValueToLocalProfile2(m_server.GetServerName(), deviceIdByteSum, storedUserId);
			}
			userId = IOUtil.ReadIntValueFromLocalProfile2(m_server.GetServerName(), deviceIdByteSum, -1);
			AdMgr.InitPlayer(userId);
		}
		else
		{
			userId = -1;
		}
	}

	/// <summary>
	/// The language saved in the profile wins; the device language is only the default. Both LocMgr
	/// and PreConfigLocMgr get the same language so text shown before and after config loading
	/// matches.
	/// </summary>
	private void SetLanguage()
	{
		string deviceLanguage = LocMgr.instance.GetDeviceLanguage();
		string language = IOUtil.ReadValueFromLocalProfile("language", deviceLanguage);
		LocMgr.instance.SetLanguage(language);
		PreConfigLocMgr.instance.Load(language);
	}

	/// <summary>
	/// When a debug interrupt happened, this returns without setting initAutoLoginDetectComplete.
	/// </summary>
	private IEnumerator InitAutoLoginDetect()
	{
		if (hasBeenDebugInterrupted)
		{
			yield break;
		}
		Analytics.GetEvent<LoadStepEvent>().PassStep("1_InitLogin");
		WinMgr.GetInstance().StartLoadingBarStep("login", LOADING_ESTIMATE_LOGIN_TIME);
		// Dev mode fakes a successful login with status 200. It then polls every 0.25 s until
		// stuffNeedsHomeReady, because the starting map can only load once the home is ready;
		// after that it gives the player a fresh status model.
		if (loadDevStartingMap)
		{
			SingleLoginCallback(200, null);
			while (!stuffNeedsHomeReady)
			{
				yield return new WaitForSeconds(0.25f);
			}
			LoadEntireGameStateByFile("devStartingMap");
			player.SetPlayerStatusModel(new PlayerStatusModel());
			devLoginMode = true;
		}
		else
		{
			LoginPreparation();
		}
		initAutoLoginDetectComplete = true;
		yield break;
	}

	/// <summary>
	/// Clearing initChatComplete makes the InitChat loop call StartChatUpdates again once its
	/// conditions hold; an open chat window is closed first.
	/// </summary>
	public void RestartChat()
	{
		initChatComplete = false;
		if (WinMgr.GetInstance().IsChatOpen())
		{
			WinMgr.GetInstance().HideChatWin();
		}
	}

	/// <summary>
	/// Never ends and yields every frame. Chat starts only when the player has a clan id other than
	/// -1, and then waits until the player is logged in, simulation is initialised, no restart is
	/// running, the player is at a peaceful home and the world has finished populating.
	/// StartChatUpdates runs once per cycle of the flag, which RestartChat resets.
	/// </summary>
	private IEnumerator InitChat()
	{
		while (true)
		{
			while (!initChatComplete)
			{
				if (pm != null && pm.GetClanId2() != -1)
				{
					while (!IsLoggedIn() || !initSimulationComplete || m_isRestarting || !IsAtPeacefulHome() || !GlobalVars.isWorldFinishedPopulating)
					{
						yield return 0;
					}
					using (new PrintProfileScope("InitChat"))
					{
						pm.StartChatUpdates();
						initChatComplete = true;
					}
				}
				yield return 0;
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Hides every tileset child first, then shows an existing child with the requested name.
	/// Otherwise it loads the "default" or "desert" prefab. Any other name logs an error and leaves
	/// all tilesets hidden.
	/// </summary>
	public void ChangeTileset(string tilesetName)
	{
		for (int i = 0; i < tilesets.transform.childCount; i++)
		{
			tilesets.transform.GetChild(i).gameObject.SetActive(value: false);
		}
		if (tilesets.transform.Find(tilesetName) != null)
		{
			tilesets.transform.Find(tilesetName).gameObject.SetActive(value: true);
			return;
		}
		string path;
		switch (tilesetName)
		{
		case "default":
			path = "Other/tileset_default/default";
			break;
		case "desert":
			path = "Other/tileset_desert/desert";
			break;
		default:
			DBG.Log("Invalid tileset: " + tilesetName, DBG.LogSeverity.ERROR);
			return;
		}
		// The bundle reference is added even if loading returned null. The instance is renamed to
		// tilesetName so a later call finds it with Find instead of loading it again.
		GameObject original = Util.LoadResourceAndCacheBundle<GameObject>(path, ".prefab");
		BundleMgr.AddRef(path, base.gameObject);
		if (original != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(original);
			Util.Parent(gameObject, tilesets);
			gameObject.SetActive(value: true);
			gameObject.name = tilesetName;
		}
	}

	/// <summary>
	/// Object.Destroy is deferred to the end of the frame, so childCount and the child indices stay
	/// stable while this loop runs.
	/// </summary>
	public void DestroyTilesets()
	{
		for (int i = 0; i < tilesets.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(tilesets.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Restarts the splash fade from its start. The loading and globe windows are shown only while
	/// the world has not finished populating.
	/// </summary>
	public void PlaySplashFromHard()
	{
		PlayElreVelJingle();
		splashTexture.mainTexture = hardSplash;
		splashTexture.enabled = true;
		splashTween.ResetToBeginning();
		splashTween.enabled = true;
		if (!GlobalVars.isWorldFinishedPopulating)
		{
			WinMgr.GetInstance().loadinGlobeWin.OnHardReset();
			WinMgr.GetInstance().SetLoadingWinActiveGameStart(active: true);
			WinMgr.GetInstance().SetLoadingGlobeWinActive(active: true);
		}
	}

	/// <summary>
	/// Plays only when the profile "sound" setting is on (default on). The AudioSource is added on
	/// first use and shared with PlayDominationsJingle, so playing one replaces the other's clip.
	/// </summary>
	private void PlayElreVelJingle()
	{
		if (IOUtil.ReadBoolFromLocalProfileRoot("sound", true))
		{
			if (jingleAudioSource == null)
			{
				jingleAudioSource = base.gameObject.AddComponent<AudioSource>();
			}
			if (elreVelJingle != null)
			{
				jingleAudioSource.clip = elreVelJingle;
				jingleAudioSource.Play();
			}
		}
	}

	private void PlayDominationsJingle()
	{
		if (IOUtil.ReadBoolFromLocalProfileRoot("sound", true))
		{
			if (jingleAudioSource == null)
			{
				jingleAudioSource = base.gameObject.AddComponent<AudioSource>();
			}
			if (dominationsJingle != null)
			{
				jingleAudioSource.clip = dominationsJingle;
				jingleAudioSource.Play();
			}
		}
	}

	/// <summary>
	/// Sets m_softReset so that DisableBlackout later switches from the soft splash to the hard
	/// splash instead of removing the blackout.
	/// </summary>
	public void PlaySplashFromSoft()
	{
		InitSplashSprite();
		m_softReset = true;
		blackout.SetActive(value: true);
		splashTexture.mainTexture = softSplash;
		splashTexture.enabled = true;
		splashTween.ResetToBeginning();
		splashTween.enabled = true;
	}

	/// <summary>
	/// Works in two stages and does nothing while splashTween is still enabled. After a soft splash
	/// it clears m_softReset and starts the hard splash. On a later call, with the loading window
	/// active or the world populated, it hides the blackout and splash and plays the second jingle.
	/// </summary>
	public void DisableBlackout()
	{
		if (m_softReset && !splashTween.enabled)
		{
			m_softReset = false;
			PlaySplashFromHard();
		}
		else if ((WinMgr.GetInstance().IsLoadingWinActive() || GlobalVars.isWorldFinishedPopulating) && blackout.activeSelf && !splashTween.enabled)
		{
			blackout.gameObject.SetActive(value: false);
			splashTexture.enabled = false;
			PlayDominationsJingle();
		}
	}

	/// <summary>
	/// Order matters here. LoadLocalProfile sets loadDevStartingMap, InitServer provides the server
	/// name, and the ship-build device id feeds the byte sum, and LoadUserId needs all three.
	/// StartRepeatInit starts without the soft splash because PlaySplashFromHard has just run.
	/// </summary>
	private void StartInit()
	{
		using (ScopeProfiler scopeProfiler = new ScopeProfiler("StartInit", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			using (new PrintProfileScope("InitDebug"))
			{
				InitDebug();
			}
			using (new PrintProfileScope("InitCore"))
			{
				InitCore();
			}
			FtueLoc.Sync();
			using (new PrintProfileScope("LoadLocalProfile"))
			{
				LoadLocalProfile();
			}
			using (new ScopeProfiler("InitializeReportingSetting", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				InitializeReportingSetting();
			}
			using (new ScopeProfiler("InitScalabilitySystem", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				InitScalabilitySystem();
			}
			using (new ScopeProfiler("InitServer", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				InitServer();
			}
			using (new PrintProfileScope("InitPathing"))
			{
				InitPathing();
			}
			PromoSplashManager = new SplashManager("PromoSplashes");
			EventSplashManager = new SplashManager("EventSystem");
			if (Util.IsShipBuild())
			{
				m_uniqueDeviceId = LANRATRAUtility.GetDeviceId();
			}
			using (new ScopeProfiler("LoadUserId", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				LoadUserId();
			}
			using (new PrintProfileScope("InitEarlyUI"))
			{
				InitEarlyUI();
			}
			using (new PrintProfileScope("PlaySplashFromHard"))
			{
				PlaySplashFromHard();
			}
			using (new ScopeProfiler("EtceteraAndroidInit", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				EtceteraAndroid.setAlertDialogTheme(2);
			}
			using (new ScopeProfiler("StartRepeatInit", ProfileCategory.General, useHourglass: true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				StartRepeatInit(withSplash: false);
			}
		}
	}

	/// <summary>
	/// The flood search pool is created only on devices that are not low-end.
	/// </summary>
	private void InitPathing()
	{
		if (!ScalabilityMgr.IsLowEndDevice())
		{
			FloodSearcher.InitPool(GlobalVars.MAX_PATHING_REQUESTS_PER_FRAME);
		}
	}

	/// <summary>
	/// Clears the persistence error flag and registers the 24-unit loading bar on every attempt,
	/// then starts the ping step. Without internet, it shows a popup whose retry calls the
	/// parameterless overload, so each retry plays the soft splash, and it sets inPersistenceError
	/// until the next attempt.
	/// </summary>
	private void StartRepeatInit(bool withSplash)
	{
		GlobalVars.inPersistenceError = false;
		if (withSplash)
		{
			PlaySplashFromSoft();
		}
		WinMgr.GetInstance().RegisterLoadingBar(LOADING_ESTIMATE_TOTAL_TIME);
		WinMgr.GetInstance().StartLoadingBarStep("ping", LOADING_ESTIMATE_PING_TIME);
		Util.HasInternetConnection(delegate(bool yesNo)
		{
			if (yesNo)
			{
				StartCoroutine(RepeatInit());
			}
			else
			{
				WinMgr.GetInstance().ShowConfirmPopup(miscMessagesMgr.GetWithLoc("error_connection_title"), miscMessagesMgr.GetWithLoc("error_connection_body") + '\n' + miscMessagesMgr.GetWithLoc("settings_win_player_id") + userId, delegate
				{
					StartRepeatInit();
				}, miscMessagesMgr.GetWithLoc("action_try_again"));
				Analytics.GetEvent<ErrorEvent>().Error("network_connection_error", "StartRepeatInit", "No internet on hard reset");
				GlobalVars.inPersistenceError = true;
			}
		});
	}

	private void StartRepeatInit()
	{
		StartRepeatInit(withSplash: true);
	}

	/// <summary>
	/// The debug interrupt window only opens in non-ship builds, on a real mobile device or when
	/// GlobalVars forces it. While the window is open, the loading windows' colliders are off.
	/// </summary>
	private IEnumerator RepeatInit()
	{
		Analytics.GetEvent<LoadStepEvent>().BeginLoading();
		NativeServices.StartTrackingNotifications();
		WinMgr.GetInstance().FinishLoadingBarStep("ping");
		WinMgr.GetInstance().StartLoadingBarStep("debugInterrupt", LOADING_ESTIMATE_DEBUG_INTERRUPT);
		if (!Util.IsShipBuild() && (Util.IsReallyMobileDevice() || GlobalVars.shouldAlwaysShowDebugInterrupt))
		{
			using (new PrintProfileNamedScope("DebugInterrupt"))
			{
				float debugInterruptTime = GlobalVars.DEBUG_INTERRUPT_WINDOW_TIME;
				WinMgr.GetInstance().loadingWin.GetComponent<BoxCollider>().enabled = false;
				WinMgr.GetInstance().loadinGlobeWin.GetComponent<BoxCollider>().enabled = false;
				isInDebugInterrupt = true;
				WinMgr.GetInstance().loadingWin.SetTooltip("Debug interrupt window");
				yield return new WaitForSeconds(debugInterruptTime);
				isInDebugInterrupt = false;
			}
			// After an interrupt, startup blocks until the terminal command finishes;
			// InitAutoLoginDetect also checks hasBeenDebugInterrupted and skips login.
			if (hasBeenDebugInterrupted)
			{
				while (isWaitingTerminalCommand)
				{
					yield return 0;
				}
			}
			WinMgr.GetInstance().loadingWin.SetTooltip(string.Empty);
		}
		WinMgr.GetInstance().FinishLoadingBarStep("debugInterrupt");
		// Colliders are turned back on every time, even when no interrupt window was shown.
		WinMgr.GetInstance().loadinGlobeWin.GetComponent<BoxCollider>().enabled = true;
		WinMgr.GetInstance().loadingWin.GetComponent<BoxCollider>().enabled = true;
		// These coroutines start on the initCoroutines component, so they belong to that object
		// rather than to Main. They run concurrently and wait on each other only through the
		// shared completion flags.
		InitCoroutines ic = initCoroutines;
		ic.StartCoroutine(InitChat());
		ic.StartCoroutine(InitOtherGameSystemsOnApplicationStart());
		ic.StartCoroutine(InitWinControllerPrefabs());
		ic.StartCoroutine(InitAutoLoginDetect());
		ic.StartCoroutine(InitWinMgr());
		ic.StartCoroutine(InitSimulation());
		ic.StartCoroutine(InitPurchasing());
		ic.StartCoroutine(MiscTick());
		ic.StartCoroutine(RestartDetectionTick());
		ic.StartCoroutine(FlushPersistenceBatchTick());
		ic.StartCoroutine(GameBehindDetectionTick());
		ic.StartCoroutine(FlushSplunkBatchTick());
		ic.StartCoroutine(FlushAnalyticsTick());
	}
}
