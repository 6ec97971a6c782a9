/*
 * Init clears a single static table and fills it with one EntityConfig per <entity> under the
 * root's <entities> section, keyed by entity id, and Get looks entries up in it. The constructor
 * reads attributes through the static Read helpers, which fall back to defaults, and stores
 * per-level stats, health and upgrade time in dictionaries keyed by each <level>'s n. Each helper
 * config is built only when its child element is present. Lookups for a level or stat that was
 * never read give 0 or an empty table, not an error.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Static description of one kind of entity, read from its &lt;entity id="..."&gt; element of the
/// config. Stats are per level: level N's &lt;level n="N"&gt; holds &lt;stat id="TAG" value="V"/&gt;.
/// </summary>
public class EntityConfig
{
	/// <summary>
	/// Shared by every caller of Get; Init empties it first, so nothing from an earlier load
	/// survives.
	/// </summary>
	private static Dictionary<TagEnum, EntityConfig> s_configs = new Dictionary<TagEnum, EntityConfig>();

	public TagEnum entityId;
	public string displayName;
	public Dictionary<TagEnum, string> nationDisplayNames = new Dictionary<TagEnum, string>();
	public List<TagEnum> tags = new List<TagEnum>();
	public Vector3 box;
	public float fallSpeed;
	public bool moves;
	public bool nonCritical;
	public bool warpIn;
	public bool isGate;
	public float speed;
	public TagEnum costType;
	public List<string> states = new List<string>();
	public List<KeyValuePair<TagEnum, Vector3>> groupChildren = new List<KeyValuePair<TagEnum, Vector3>>();
	public TagEnum capStat;
	public int citizens;
	public int aoeRadius;
	public float aoeDamagePerSecond;
	public Dictionary<int, Dictionary<TagEnum, int>> levelStats = new Dictionary<int, Dictionary<TagEnum, int>>();
	public Dictionary<int, int> levelHealth = new Dictionary<int, int>();
	public Dictionary<int, double> levelUpgradeTime = new Dictionary<int, double>();
	public List<TroopModel> garrison = new List<TroopModel>();
	public Dictionary<string, RecipeConfig> recipes = new Dictionary<string, RecipeConfig>();

	public ActivationHelperConfig activationHelperConfig;
	public NextHelperConfig nextHelperConfig;
	public NinjaCampHelperConfig ninjaCampHelperConfig;
	public PartisanHelperConfig partisanHelperConfig;
	public TroopZoneHelperConfig troopZoneHelperConfig;
	public CoalitionHelperConfig coalitionHelperConfig;
	public SpecialDealHelperConfig specialDealHelperConfig;
	public bool vaultHelper;
	public bool turtleShipHelper;
	public bool paratrooperHelper;

	public EntityConfig(BXmlNode node)
	{
		entityId = ReadTag(node, "id");
		// Without a displayName attribute, the raw id string becomes the key that GetDisplayName
		// localizes.
		displayName = ReadString(node, "displayName", node.GetAttribute("id"));
		foreach (BXmlNode name in node.FindChildren("name"))
		{
			// A nation listed twice keeps its last name.
			nationDisplayNames[ReadTag(name, "nation")] = name.GetAttribute("displayName");
		}
		foreach (BXmlNode tag in node.FindChildren("tag"))
		{
			tags.Add(ReadTag(tag, "id"));
		}
		// Width and height default to 1; z is always 0.
		box = new Vector3(ReadFloat(node, "width", 1f), ReadFloat(node, "height", 1f), 0f);
		fallSpeed = ReadFloat(node, "fallSpeed", 0f);
		moves = ReadBool(node, "moves");
		nonCritical = ReadBool(node, "nonCritical");
		warpIn = ReadBool(node, "warpIn");
		isGate = ReadBool(node, "isGate");
		speed = ReadFloat(node, "speed", 0f);
		costType = ReadTag(node, "costType");
		foreach (BXmlNode state in node.FindChildren("state"))
		{
			states.Add(state.GetAttribute("id"));
		}
		foreach (BXmlNode child in node.FindChildren("child"))
		{
			groupChildren.Add(new KeyValuePair<TagEnum, Vector3>(ReadTag(child, "id"), new Vector3(ReadFloat(child, "x", 0f), ReadFloat(child, "y", 0f), 0f)));
		}
		capStat = ReadTag(node, "capStat");
		citizens = ReadInt(node, "citizens", 0);
		aoeRadius = ReadInt(node, "aoeRadius", 0);
		aoeDamagePerSecond = ReadFloat(node, "aoeDamagePerSecond", 0f);
		foreach (BXmlNode level in node.FindChildren("level"))
		{
			// A level without n is stored as level 0, and a repeated n replaces the earlier
			// level's stats, health and time.
			int n = ReadInt(level, "n", 0);
			Dictionary<TagEnum, int> stats = new Dictionary<TagEnum, int>();
			foreach (BXmlNode stat in level.FindChildren("stat"))
			{
				// A stat id repeated within one level keeps its last value.
				stats[ReadTag(stat, "id")] = ReadInt(stat, "value", 0);
			}
			levelStats[n] = stats;
			levelHealth[n] = ReadInt(level, "health", 0);
			// Read as a float and widened, so the fraction is limited to float precision.
			levelUpgradeTime[n] = ReadFloat(level, "upgradeTime", 0f);
		}
		foreach (BXmlNode defender in node.FindChildren("garrison"))
		{
			// Level and amount default to 1; a missing nation stays NULL, which
			// EntityController.GetUnspawnedDefenders replaces with the entity's own nation.
			garrison.Add(new TroopModel(ReadTag(defender, "type"), ReadInt(defender, "level", 1), ReadTag(defender, "nation"), ReadInt(defender, "amount", 1), 0, -1));
		}
		foreach (BXmlNode recipe in node.FindChildren("recipe"))
		{
			// Recipes are keyed by their id attribute, so a repeated id keeps the last recipe.
			recipes[recipe.GetAttribute("id")] = new RecipeConfig(recipe);
		}

		// A null helper config means the entity has no such helper; the three flags below only
		// record whether the element exists.
		BXmlNode helper;
		if ((helper = node.FindChild("activationHelper")) != null) activationHelperConfig = new ActivationHelperConfig(helper);
		if ((helper = node.FindChild("nextHelper")) != null) nextHelperConfig = new NextHelperConfig(helper);
		if ((helper = node.FindChild("ninjaCampHelper")) != null) ninjaCampHelperConfig = new NinjaCampHelperConfig(helper);
		if ((helper = node.FindChild("partisanHelper")) != null) partisanHelperConfig = new PartisanHelperConfig(helper);
		if ((helper = node.FindChild("troopZoneHelper")) != null) troopZoneHelperConfig = new TroopZoneHelperConfig(helper);
		if ((helper = node.FindChild("coalitionHelper")) != null) coalitionHelperConfig = new CoalitionHelperConfig(helper);
		if ((helper = node.FindChild("specialDealHelper")) != null) specialDealHelperConfig = new SpecialDealHelperConfig(helper);
		vaultHelper = node.FindChild("vaultHelper") != null;
		turtleShipHelper = node.FindChild("turtleShipHelper") != null;
		paratrooperHelper = node.FindChild("paratrooperHelper") != null;
	}

	/// <summary>
	/// Fills the table from root's &lt;entities&gt; section; a missing section leaves it empty.
	/// </summary>
	public static void Init(BXmlNode root)
	{
		s_configs.Clear();
		BXmlNode section = root.FindChild("entities");
		if (section == null)
		{
			return;
		}
		foreach (BXmlNode node in section.FindChildren("entity"))
		{
			EntityConfig config = new EntityConfig(node);
			// A repeated entity id replaces the earlier config.
			s_configs[config.entityId] = config;
		}
	}

	/// <summary>
	/// Null when the id has no config.
	/// </summary>
	public static EntityConfig Get(TagEnum entityId)
	{
		EntityConfig config;
		s_configs.TryGetValue(entityId, out config);
		return config;
	}

	/// <summary>
	/// With an owner, the name its nation gives the entity (a &lt;name nation displayName/&gt; child)
	/// when there is one.
	/// </summary>
	public string GetDisplayName(PlayerModel owner = null)
	{
		string key;
		// Falls back to the generic name when there is no owner or the owner's nation has no entry
		// of its own.
		if (owner == null || !nationDisplayNames.TryGetValue(owner.GetNation(), out key))
		{
			key = displayName;
		}
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
	}

	public int GetMaxLevel()
	{
		// Starts at 0, so a config with no levels reports 0; keys need not be contiguous: levels
		// 1, 2 and 5 give 5.
		int max = 0;
		foreach (int n in levelStats.Keys)
		{
			max = Mathf.Max(max, n);
		}
		return max;
	}

	/// <summary>
	/// A stat missing at a level reads as 0.
	/// </summary>
	public int GetStat(int level, TagEnum stat)
	{
		Dictionary<TagEnum, int> stats;
		int value;
		if (levelStats.TryGetValue(level, out stats) && stats.TryGetValue(stat, out value))
		{
			return value;
		}
		return 0;
	}

	public Dictionary<TagEnum, int> GetStats(int level)
	{
		Dictionary<TagEnum, int> stats;
		// A known level returns the stored dictionary itself, so a caller's changes alter the
		// config; an unknown level gets a fresh empty one.
		if (!levelStats.TryGetValue(level, out stats))
		{
			stats = new Dictionary<TagEnum, int>();
		}
		return stats;
	}

	/// <summary>
	/// Seconds the upgrade to that level takes.
	/// </summary>
	public double GetUpgradeTime(int level)
	{
		double time;
		// A missing level leaves the out value at its default, giving 0 seconds.
		levelUpgradeTime.TryGetValue(level, out time);
		return time;
	}

	public int GetHealth(int level)
	{
		int health;
		levelHealth.TryGetValue(level, out health);
		return health;
	}

	public static string ReadString(BXmlNode node, string name, string defaultValue)
	{
		string value = node.GetAttribute(name);
		// Only a null value takes the default; unlike ReadInt and ReadFloat, an empty value is
		// returned as it is.
		return value ?? defaultValue;
	}

	public static int ReadInt(BXmlNode node, string name, int defaultValue)
	{
		string value = node.GetAttribute(name);
		// Non-numeric text is not defaulted: int.Parse throws a FormatException and the whole
		// config load stops.
		return string.IsNullOrEmpty(value) ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
	}

	public static float ReadFloat(BXmlNode node, string name, float defaultValue)
	{
		string value = node.GetAttribute(name);
		// The invariant culture makes "1.5" parse the same on every device locale.
		return string.IsNullOrEmpty(value) ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
	}

	public static bool ReadBool(BXmlNode node, string name)
	{
		string value = node.GetAttribute(name);
		// Only the exact strings "true" or "1" read as true; "True", "yes" or a missing attribute
		// read false.
		return value == "true" || value == "1";
	}

	/// <summary>
	/// A missing attribute gives TagEnum.NULL.
	/// </summary>
	public static TagEnum ReadTag(BXmlNode node, string name)
	{
		string value = node.GetAttribute(name);
		return string.IsNullOrEmpty(value) ? TagEnum.NULL : Tag.GetTagFromString(value);
	}

	public static Dictionary<TagEnum, FuzzedInt> ReadFuzzedAmounts(BXmlNode node, string childName, ref FuzzingCoefficients coefficients)
	{
		Dictionary<TagEnum, FuzzedInt> amounts = new Dictionary<TagEnum, FuzzedInt>();
		foreach (BXmlNode child in node.FindChildren(childName))
		{
			// The coefficients are passed by ref, so whatever FuzzedInt.Create changes carries on
			// to the next child and back to the caller; a repeated id keeps its last amount.
			amounts[ReadTag(child, "id")] = FuzzedInt.Create(ref coefficients, ReadInt(child, "amount", 0));
		}
		return amounts;
	}
}
