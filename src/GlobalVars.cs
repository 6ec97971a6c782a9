/*
 * Init and SetSwitches set tunables by reflection. Each looks up public static fields by name,
 * skips readonly ones, and passes the value as text to SetField, which picks a parser from the
 * field's type. Init takes the text from the config node, trying an attribute before a child
 * element. SetSwitches takes it from the server's map, turning each value into invariant-culture
 * text. A value that fails to parse is logged and leaves the field as it was, so the defaults
 * below hold until a valid value arrives. The off-screen marker switches sit apart, in a private
 * dictionary that only Init fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Game-wide tunables and runtime flags. Every public static field that is not readonly is a
/// tunable that Init overrides from the config's globalVars node (an attribute or a child element
/// of the same name); the values written here are the defaults when the config does not name
/// them. The readonly byte tables are hidden strings and are not read from the config.
/// </summary>
public static class GlobalVars
{
	public static class OffScreenNotifSwitches
	{
		/// <summary>
		/// An entity type shows an off-screen marker unless the config switched it off.
		/// </summary>
		public static bool GetValue(TagEnum entityId)
		{
			bool value;
			// A missing entry reads true, so only a stored false turns the marker off.
			return !m_offScreenNotifSwitches.TryGetValue(entityId, out value) || value;
		}
	}

	/// <summary>
	/// This is private, so the public-field reflection in Init and SetSwitches never treats it as a
	/// tunable.
	/// </summary>
	private static Dictionary<TagEnum, bool> m_offScreenNotifSwitches = new Dictionary<TagEnum, bool>();

	// Hidden byte tables read by Main.contentCheck.
	public static readonly byte[] FRUIT_TREE_VERTEX_COUNT = { };
	/// <summary>
	/// These are readonly, so the IsInitOnly check makes both Init and SetSwitches skip every table
	/// in this group.
	/// </summary>
	public static readonly byte[] deer_pixels = { };
	public static readonly byte[] deer_pixel_count = { };
	public static readonly byte[] deer_pixel_offset = { };
	public static readonly byte[] deer_vertex_count = { };
	public static readonly byte[] deer_vertex_offset = { };
	public static readonly byte[] deer_shaders = { };
	public static readonly byte[] deer_shader_count = { };
	public static readonly byte[] deer_shader_offset = { };
	public static readonly byte[] fruit_pixel_count = { };
	public static readonly byte[] fruit_pixel_icon = { };
	public static readonly byte[] fruit_pixel_offset = { };
	public static readonly byte[] fruit_shader_icon = { };
	public static readonly byte[] fruit_shader_index = { };
	public static readonly byte[] fruit_vertex_offset = { };

	// World and camera.
	public static int WorldWidth = 64;
	/// <summary>
	/// A tunable's field name is its config and switch key, and SetSwitches matches it exactly, so
	/// renaming a field changes which text sets it.
	/// </summary>
	public static int WorldHeight = 64;
	public static float CAMERA_DEFAULT_ZOOM = 10f;
	public static float BASE_CAMERA_MAX_PAN_X = 30f;
	public static float BASE_CAMERA_MAX_PAN_Y = 30f;
	public static float CTW_CAMERA_MAX_PAN_X = 30f;
	public static float CTW_CAMERA_MAX_PAN_Y = 30f;
	public static float CAMERA_MAX_PAN_X = 30f;
	public static float CAMERA_MAX_PAN_Y = 30f;
	/// <summary>
	/// Vector3 tunables are written as comma-separated x,y,z, and SetField fills a missing part
	/// with 0.
	/// </summary>
	public static Vector3 EmbassyLocation = Vector3.zero;
	public static Vector3 LeagueDockLoc = Vector3.zero;
	public static Vector3 MuseumLocation = Vector3.zero;
	public static Vector3 CrownDockLocation = Vector3.zero;
	public static Vector3 TurtleShipLoc = Vector3.zero;
	public static int RENDERQUEUE_LOW_FILL_GRASS_BACKGROUND = 1000;

	// Performance.
	public static int ApplicationTargetFramerate = 30;
	public static int ApplicationMinSystemMemory = 1024;
	public static int ApplicationMinGPUMemory = 256;
	public static int LIB_GC_DIVISOR_DEFAULT = 4;
	public static int LIB_GC_DIVISOR_SAVE_MEMORY = 8;
	public static bool DisableGCForAllLoadScreens = false;
	public static bool DisableGCForFtueBattleLoadScreen = false;
	public static int InitSpeed = 10;
	public static int MAX_PATHING_REQUESTS_PER_FRAME = 4;
	public static int OUT_OF_DISK_SPACE_THRESHOLD_MB = 100;

	// Server sync and timing.
	public static float FLUSH_TIME_SEC = 5f;
	public static bool FLUSH_ON_EACH_FIXED_UPDATE = false;
	public static float ANALYTICS_FLUSH_TIME_SEC = 30f;
	public static float TIME_BEHIND_FOR_NOTICE = 3f;
	public static float TIME_BEHIND_FOR_ERROR = 30f;
	public static float TIME_BEHIND_FOR_BATTLE_ERROR = 10f;
	public static float MAX_TIMEBEHIND_SEC = 10f;
	public static double AVG_LATENCY_COEFFICIENT = 2.0;
	public static int QUEUE_DEPTH_WARNING_THRESHOLD = 10;
	/// <summary>
	/// 1800000 ms is 30 minutes. GameInputArbitrator.HasBeenIdle converts its elapsed seconds to
	/// milliseconds before comparing against this.
	/// </summary>
	public static long AFK_TIME_MILLIS = 1800000L;
	public static double PauseTimeForReset = 300.0;
	public static bool SoftResetImmediately = false;
	public static float IDLE_CHECK_HEARTBEAT_SECONDS = 60f;
	public static float IDLE_INACTION_SECONDS = 30f;
	public static bool ForceDisableIdle = false;
	public static int CAPTCHA_TEXT_LENGTH = 4;
	public static double CAPTCHA_TIMEOUT_SECONDS = 14400.0;
	public static float ON_HARVEST_SAVE_COOLDOWN = 10f;
	public static float DEBUG_INTERRUPT_WINDOW_TIME = 2f;
	public static BinaryDataFormat BinaryDataFormatPost;
	public static BinaryDataFormat BinaryDataFormatResponseRequest;
	public static bool WriteToSplunk = false;
	public static int BundleProgressReportSampling = 0;
	public static bool BundlePromptHardAos = false;
	public static bool BundlePromptPreloadAos = false;
	public static bool BundlePromptEventAos = false;
	public static bool ForceNextConfigDownload = false;

	// Battle.
	public static float POST_BATTLE_DURATION = 3f;
	public static float BATTLE_DURATION = 180f;
	public static float TROOP_SPREAD = 1f;
	public static bool FIGHT_SPEEDUP_ENABLED = true;
	public static int ReplayDataVersion = 1;
	public static bool EnableReplayDebug = false;
	public static bool DisableIsobodyVerification = false;
	public static bool shareReplaysEnabled = true;
	public static bool shareWorldWarReplaysEnabled = true;

	// Player economy and features.
	public static int STARTING_GEMS = 500;
	public static int PLAYER_STARTING_TROPHIES = 0;
	public static int FTUEUpgradeArmyAgeThreshold = 3;
	public static int FTUEUpgradeArmyThreshold = 3;
	public static int NotificationPromptFirstRescheduleDays = 3;
	public static bool NotificationFilteringEnabled = false;
	public static bool AdvisorEnabled = false;
	public static bool BlessingEventActive = false;
	public static bool CommandPostFtueEnabled = false;
	public static bool CoalitionDynamicPricingEnabled = false;
	public static bool CrownPassEnabled = false;
	public static bool DoMapExpansion = false;
	public static bool EmbassyEnable = false;
	public static bool EnableAllianceCurrency = false;
	public static bool EnableExpeditions = false;
	public static bool ENABLE_GAME_REVIEW_RATING_PROMPT = false;
	public static bool ENABLE_GAME_REVIEW_RATING_RE_PROMPT = false;
	public static bool LeagueDebug = false;
	public static bool ResourcePurchaseActive = false;
	public static bool TravelingMerchantIsActive = false;
	public static string TravelingMerchantSplash = string.Empty;
	public static long TravelingMerchantSplashSize = 0L;
	public static string DailyRewardedVideoPlacement = string.Empty;
	public static bool ValidatePersistentXP = false;
	public static bool validate_building_counts = false;
	public static bool repair_building_counts = false;
	public static bool recover_broken_ftue = false;
	public static bool worldWarEnabled = false;
	public static bool timeWarpMode = false;
	public static bool shouldAlwaysShowDebugInterrupt = false;
	public static string MAP_EDIT_KEY = "map_edit";
	public static string Gamename = string.Empty;
	public static string CSEmail = string.Empty;
	public static string FeedbackEmail = string.Empty;

	// Popup and event hashes.
	public static string EventSystemHash = "0";
	public static string AgeUpDealHash = "0";
	/// <summary>
	/// This is set as comma-separated text. Each set replaces the whole list object, so references
	/// taken earlier keep the old list.
	/// </summary>
	public static List<string> TreasurePassHashes = new List<string>();
	public static bool HasOpenedMultipopDrawer = false;

	// Runtime flags and counters the game sets while it runs: properties, so neither the config nor
	// the server switches (which set fields) can change them.
	public static bool isAutomatedBuild { get; set; } = false;
	public static bool isDoingCombatTest { get; set; } = false;
	public static int initCounter { get; set; } = 0;
	public static bool inPersistenceError { get; set; } = false;
	public static bool inFindingNextMatch { get; set; } = false;
	public static bool inMapEditorMode { get; set; } = false;
	public static bool inStartPlayerAttack { get; set; } = false;
	public static bool isInAssetBundleFailure { get; set; } = false;
	public static bool isInBattleCompletion { get; set; } = false;
	public static bool isInReplayInitialization { get; set; } = false;
	public static bool isInReplayTestMode { get; set; } = false;
	public static bool isInRequiresAppUpdate { get; set; } = false;
	public static bool isInSoftReset { get; set; } = false;
	public static bool isInStreamingReplayMode { get; set; } = false;
	public static bool isInWorldInitialization { get; set; } = false;
	public static bool isLoadingFromFile { get; set; } = false;
	public static bool isLoadingPlayer { get; set; } = false;
	public static bool isPossiblyAFK { get; set; } = false;
	public static bool isPossiblyIdle { get; set; } = false;
	public static bool isResetting { get; set; } = false;
	public static bool isUnderAttack { get; set; } = false;
	public static bool isWaitingForAttackToComplete { get; set; } = false;
	public static bool isWakingUp { get; set; } = false;
	public static bool isWorldFinishedPopulating { get; set; } = false;
	public static bool hasShownNetworkErrorPopup { get; set; } = false;
	public static bool noOpponentFound { get; set; } = false;
	public static bool returningFromBattle { get; set; } = false;
	public static bool requestingInventoryUpdate { get; set; } = false;
	public static bool useWorldWarLayout { get; set; } = false;
	public static bool UpdateDailyVideoRewards { get; set; } = false;
	public static bool FRUIT_TREE_VERTEX_BREAK { get; set; } = false;
	public static double lastInputTime { get; set; } = 0.0;
	public static long firstConnectedLoginTime { get; set; } = 0L;
	public static int emissaryCounter { get; set; } = 0;
	public static int ManualsInFlight { get; set; } = 0;
	public static int SpeedUpInFlight { get; set; } = 0;

	/// <summary>
	/// Overrides each tunable named by the node. A child element named OffScreenNotifSwitches
	/// holds one attribute per entity type (tag name = true/false).
	/// </summary>
	public static void Init(BXmlNode globalVarsNode)
	{
		// With no node, every tunable and switch keeps its default.
		if (globalVarsNode == null)
		{
			return;
		}
		// Every public static field is visited, readonly tables included, so the IsInitOnly check
		// is what stops those from being written.
		foreach (FieldInfo field in typeof(GlobalVars).GetFields(BindingFlags.Public | BindingFlags.Static))
		{
			if (field.IsInitOnly)
			{
				continue;
			}
			// A null from GetAttribute means the attribute is absent. Only then is a child element
			// of the same name read, so an attribute wins over a child.
			string text = globalVarsNode.GetAttribute(field.Name);
			if (text == null)
			{
				BXmlNode child = globalVarsNode.FindChild(field.Name);
				text = (child != null) ? child.Value : null;
			}
			if (text != null)
			{
				// An empty attribute still counts as present: an int tunable then logs a bad
				// value, and a bool one becomes false.
				SetField(field, text);
			}
		}
		// No field is named OffScreenNotifSwitches, so the loop above skips this child and only
		// this block reads it.
		BXmlNode switches = globalVarsNode.FindChild("OffScreenNotifSwitches");
		if (switches != null)
		{
			foreach (KeyValuePair<string, string> attribute in switches.Attributes)
			{
				// Each attribute name is turned into an entity tag. Convert.ToBoolean takes true
				// or false in any case, but not the 1 that SetField accepts.
				m_offScreenNotifSwitches[Tag.GetTagFromString(attribute.Key)] = Convert.ToBoolean(attribute.Value);
			}
		}
	}

	/// <summary>
	/// Applies the switches the server sends with the login answer: each key that names a tunable
	/// sets it.
	/// </summary>
	public static void SetSwitches(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> item in data)
		{
			// GetField matches the key's case exactly. A key naming a property, a private member
			// or nothing finds no field and is ignored.
			FieldInfo field = typeof(GlobalVars).GetField(item.Key, BindingFlags.Public | BindingFlags.Static);
			if (field != null && !field.IsInitOnly && item.Value != null)
			{
				// Invariant text keeps 2.5 as 2.5 whatever the device locale. A boxed true becomes
				// True, which SetField accepts case-insensitively. A null value is skipped, not
				// written.
				SetField(field, Convert.ToString(item.Value, CultureInfo.InvariantCulture));
			}
		}
	}

	/// <summary>
	/// Only the treasure pass hashes are cleared; EventSystemHash and AgeUpDealHash keep their
	/// values.
	/// </summary>
	public static void ResetPopupHashes()
	{
		TreasurePassHashes.Clear();
	}

	private static void SetField(FieldInfo field, string text)
	{
		Type type = field.FieldType;
		// Every parser sees trimmed text, so a string tunable can never begin or end with spaces.
		text = text.Trim();
		try
		{
			if (type == typeof(string))
			{
				field.SetValue(null, text);
			}
			else if (type == typeof(Vector3))
			{
				string[] parts = text.Split(',');
				// For example, "1.5, 2" gives (1.5, 2, 0), and parts past the third are ignored.
				field.SetValue(null, new Vector3(ParseFloat(parts, 0), ParseFloat(parts, 1), ParseFloat(parts, 2)));
			}
			else if (type == typeof(List<string>))
			{
				List<string> list = new List<string>();
				// For example, " a , b,,c" becomes [a, b, c]: the empty piece is dropped and each
				// kept piece is trimmed. A piece made only of spaces is kept as an empty string.
				foreach (string part in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					list.Add(part.Trim());
				}
				field.SetValue(null, list);
			}
			else if (type == typeof(bool))
			{
				// Only 1 or true, in any case, gives true; yes, on or any other text sets false
				// rather than failing.
				field.SetValue(null, text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
			}
			else if (type.IsEnum)
			{
				// Enum names match case-insensitively, and Enum.Parse also accepts a number or
				// comma-joined names.
				field.SetValue(null, Enum.Parse(type, text, true));
			}
			else if (typeof(IConvertible).IsAssignableFrom(type))
			{
				// Ints, longs, floats and doubles land here and parse with the invariant culture,
				// so decimals need a point. Non-numeric or overflowing text throws into the catch
				// below.
				field.SetValue(null, Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
			}
			else
			{
				// A field type that none of the branches handles is logged and left unchanged.
				DBG.Log("[GlobalVars] no reader for " + field.Name + " of type " + type.Name, DBG.LogSeverity.WARN);
			}
		}
		catch (Exception e)
		{
			// The field keeps its earlier value, and the caller's loop goes on to the next field.
			DBG.Log("[GlobalVars] bad value '" + text + "' for " + field.Name + ": " + e.Message, DBG.LogSeverity.WARN);
		}
	}

	private static float ParseFloat(string[] parts, int index)
	{
		// A missing part reads 0. A part that is not a number throws FormatException, which
		// SetField catches, leaving the whole vector unchanged.
		return (index < parts.Length) ? float.Parse(parts[index].Trim(), CultureInfo.InvariantCulture) : 0f;
	}
}
