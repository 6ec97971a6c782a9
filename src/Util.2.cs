using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class Util
{
	private static World m_world;

	private static System.Random m_random = new System.Random(0);

	private static Dictionary<string, UnityEngine.Object> m_resourceCache = new Dictionary<string, UnityEngine.Object>();

	#region Platform and build

	/// <summary>
	/// Whether the game takes its mobile path (server login, downloaded configs); only a mobile
	/// player does.
	/// </summary>
	public static bool IsMobileDevice()
	{
		return IsReallyMobileDevice();
	}

	/// <summary>
	/// True only on an Android or iOS player.
	/// </summary>
	public static bool IsReallyMobileDevice()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	/// <summary>
	/// A ship build is one made for the live branches.
	/// </summary>
	public static bool IsShipBuild()
	{
		Main main = Main.GetInstance();
		if (main == null || main.buildVersion == null)
		{
			return false;
		}
		switch (main.buildVersion.Branch)
		{
			case BuildVersion.BuildBranch.Live:
			case BuildVersion.BuildBranch.LiveADK:
			case BuildVersion.BuildBranch.LiveAsia:
			case BuildVersion.BuildBranch.LiveADKAsia:
				return true;
		}
		return false;
	}

	/// <summary>
	/// The game server is in-process here, so it is always reachable and the check answers at once.
	/// </summary>
	public static void HasInternetConnection(Action<bool> onResult)
	{
		onResult(true);
	}

	/// <summary>
	/// HasInternetConnection answers at once, so no check is ever left running to stop.
	/// </summary>
	public static void StopInternetConnectionCheck()
	{
	}

	#endregion

	#region Strings, data and files

	/// <summary>
	/// The hidden byte tables are not decoded.
	/// </summary>
	public static string DecodeString(byte[] encoded)
	{
		return string.Empty;
	}

	public static void ClearStringBuilder(ref StringBuilder stringBuilder)
	{
		if (stringBuilder == null)
		{
			stringBuilder = new StringBuilder();
		}
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Undoes URL escaping until nothing is left to undo, so text escaped twice comes back whole.
	/// </summary>
	public static string TotallyUnEscape(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		string previous;
		do
		{
			previous = text;
			text = Uri.UnescapeDataString(text.Replace('+', ' '));
		}
		while (text != previous);
		return text;
	}

	/// <summary>
	/// "a/b" and "a/b/" give "a/b/"; an empty subdir stays empty.
	/// </summary>
	public static string EnsureSubdirFormat(string subdir)
	{
		if (string.IsNullOrEmpty(subdir) || subdir.EndsWith("/"))
		{
			return subdir ?? string.Empty;
		}
		return subdir + "/";
	}

	public static byte[] DecompressGZIP(byte[] compressed)
	{
		using (MemoryStream input = new MemoryStream(compressed))
		using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
		using (MemoryStream output = new MemoryStream())
		{
			gzip.CopyTo(output);
			return output.ToArray();
		}
	}

	/// <summary>
	/// Text of a saved map or game state: the file under the game's folder when one was saved
	/// there, otherwise the resource of that name (path/fileName).
	/// </summary>
	public static string loadFromFile(string fileName, string path)
	{
		string localPath = IOUtil.GetLocalFilePath(fileName, path);
		if (File.Exists(localPath))
		{
			return File.ReadAllText(localPath);
		}
		TextAsset asset = Resources.Load<TextAsset>(EnsureSubdirFormat(path) + fileName);
		return (asset != null) ? asset.text : null;
	}

	/// <summary>
	/// Loads a resource once and keeps it; the extension is the one its bundle file would have
	/// and is not part of a resource path.
	/// </summary>
	public static T LoadResourceAndCacheBundle<T>(string path, string extension) where T : UnityEngine.Object
	{
		UnityEngine.Object cached;
		if (!m_resourceCache.TryGetValue(path, out cached) || cached == null)
		{
			cached = Resources.Load<T>(path);
			if (cached != null)
			{
				m_resourceCache[path] = cached;
			}
		}
		return cached as T;
	}

	/// <summary>
	/// Assembles the config from a resource that lists its parts, e.g.
	/// &lt;xmlAssembly root="config"&gt;&lt;include path="Config/globalVars"/&gt;...&lt;/xmlAssembly&gt;:
	/// the document element of each part (a resource XML) goes under the root, in the listed order.
	/// </summary>
	public static XmlDocument assembleXML(string path)
	{
		XmlDocument assembly = LoadXmlResource(path);
		XmlDocument result = new XmlDocument();
		string rootName = assembly.DocumentElement.GetAttribute("root");
		XmlElement root = result.CreateElement(string.IsNullOrEmpty(rootName) ? "root" : rootName);
		result.AppendChild(root);
		foreach (XmlNode include in assembly.DocumentElement.ChildNodes)
		{
			XmlElement element = include as XmlElement;
			if (element == null || element.Name != "include")
			{
				continue;
			}
			XmlDocument part = LoadXmlResource(element.GetAttribute("path"));
			root.AppendChild(result.ImportNode(part.DocumentElement, true));
		}
		return result;
	}

	private static XmlDocument LoadXmlResource(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			throw new FileNotFoundException("Config resource not found: " + path);
		}
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(asset.text);
		return doc;
	}

	/// <summary>
	/// The node's attribute of that name, else the text of its child of that name, else the default.
	/// </summary>
	public static string BXmlString(BXmlNode node, string name, string defaultValue)
	{
		string value = node.GetAttribute(name);
		if (value != null)
		{
			return value;
		}
		BXmlNode child = node.FindChild(name);
		return (child != null) ? child.Value : defaultValue;
	}

	#endregion

	#region JSON

	/// <summary>
	/// Objects come back as Dictionary&lt;string, object&gt;, arrays as object[], integers as int
	/// (long when they do not fit), reals as double.
	/// </summary>
	public static T JsonDeserialize<T>(string json)
	{
		if (json == null)
		{
			return default(T);
		}
		object value;
		using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
		{
			value = ToPlain(JToken.ReadFrom(reader));
		}
		return (value is T) ? (T)value : JsonCoerceType<T>(value);
	}

	public static string JsonSerialize(object value)
	{
		return JsonConvert.SerializeObject(value);
	}

	/// <summary>
	/// Serializes at most maxDepth levels deep; deeper containers are written as null.
	/// </summary>
	public static string JsonSerialize(object value, int maxDepth)
	{
		return JsonConvert.SerializeObject(Truncate(value, maxDepth));
	}

	/// <summary>
	/// Converts a value from JsonDeserialize to T, e.g. object[] of dictionaries to
	/// List&lt;EntityPosition&gt; or a boxed long to int.
	/// </summary>
	public static T JsonCoerceType<T>(object value)
	{
		if (value == null)
		{
			return default(T);
		}
		if (value is T)
		{
			return (T)value;
		}
		return JToken.FromObject(value).ToObject<T>();
	}

	private static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					dict[property.Name] = ToPlain(property.Value);
				}
				return dict;
			case JTokenType.Array:
				JArray array = (JArray)token;
				object[] items = new object[array.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = ToPlain(array[i]);
				}
				return items;
			case JTokenType.Integer:
				object integer = ((JValue)token).Value;
				if (integer is System.Numerics.BigInteger)
				{
					return (double)(System.Numerics.BigInteger)integer;
				}
				long number = Convert.ToInt64(integer);
				return (number >= int.MinValue && number <= int.MaxValue) ? (object)(int)number : number;
			case JTokenType.Float:
				return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return token.ToString();
		}
	}

	private static object Truncate(object value, int depth)
	{
		if (value is IDictionary dictionary)
		{
			if (depth <= 0)
			{
				return null;
			}
			Dictionary<string, object> copy = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary)
			{
				copy[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Truncate(entry.Value, depth - 1);
			}
			return copy;
		}
		if (value is IEnumerable list && !(value is string))
		{
			if (depth <= 0)
			{
				return null;
			}
			List<object> copy = new List<object>();
			foreach (object item in list)
			{
				copy.Add(Truncate(item, depth - 1));
			}
			return copy;
		}
		return value;
	}

	#endregion

	#region Entities and saving

	public static Dictionary<string, object> GameObjectToDictionary(EntityController ec)
	{
		return ec.GetSaveObject();
	}

	/// <summary>
	/// Creates the entities of the objects the server keeps for a player: each value is an
	/// entity's saved data, as JSON text or already as a dictionary. A bad record is logged and
	/// skipped.
	/// </summary>
	public static List<EntityController> GetEntitiesFromJSONData(Dictionary<string, object> worldData, PlayerModel pm)
	{
		List<EntityController> entities = new List<EntityController>();
		if (worldData == null)
		{
			return entities;
		}
		foreach (KeyValuePair<string, object> entry in worldData)
		{
			Dictionary<string, object> data = (entry.Value is string) ? JsonDeserialize<Dictionary<string, object>>((string)entry.Value) : entry.Value as Dictionary<string, object>;
			if (data == null || !data.ContainsKey("entityId"))
			{
				DBG.Log("Object " + entry.Key + " has no entity data", DBG.LogSeverity.ERROR);
				continue;
			}
			try
			{
				entities.Add(GameObjectFactory.CreateEntityByConfig(Tag.GetTagFromString((string)data["entityId"]), pm, data));
			}
			catch (Exception e)
			{
				DBG.Log("Unable to create object " + entry.Key + " : " + e, DBG.LogSeverity.ERROR);
			}
		}
		return entities;
	}

	public static EntityController FindBattleEntity(int battleId)
	{
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec != null && ec.battleId == battleId)
			{
				return ec;
			}
		}
		return null;
	}

	public static EntityController GetCurrentWorldTownHall()
	{
		return Main.GetInstance().tagQuery.GetOne(TagEnum.town_hall);
	}

	/// <summary>
	/// The villa is the entity type named "villa"; it counts while one is in the home simulation.
	/// </summary>
	public static bool HasActiveVilla()
	{
		TagEnum villa = Tag.GetTagFromString("villa");
		return villa != TagEnum.Unknown && Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().tagQuery.GetOne(villa) != null;
	}

	/// <summary>
	/// One more troop for the camp: it is added to what the camp holds and, with walkIn and a
	/// spawn point, a unit appears at the spawn point and walks to the camp.
	/// </summary>
	public static void AddTroopToSimulation(EntityController camp, TagEnum troopType, TroopCampHelper.MethodToFormation method, bool walkIn, EntityController spawnPoint)
	{
		if (camp == null)
		{
			return;
		}
		PlayerModel pm = camp.pm;
		int level = Mathf.Max(1, pm.GetTroopLevel(troopType));
		TroopModel held = camp.GetTroops().Find(t => t.troopType == troopType && t.level == level);
		if (held != null)
		{
			held.numTroops++;
		}
		else
		{
			camp.GetTroops().Add(new TroopModel(troopType, level, camp.GetNation(), 1, 0, -1));
		}
		if (walkIn && spawnPoint != null && method == TroopCampHelper.MethodToFormation.MOVE)
		{
			EntityController unit = Main.GetInstance().DeployTroopByModel(new TroopModel(troopType, level, camp.GetNation(), 1, 0, -1), spawnPoint.isobody.position, pm);
			unit.SetTargetLocation(camp.isobody.position);
		}
	}

	/// <summary>
	/// Puts the troops spent in the last battle back into the home camps at once.
	/// </summary>
	public static void InstantRetrainAll(PlayerModel pm)
	{
		EntityController camp = null;
		foreach (EntityController factory in Main.GetInstance().tagQuery.Get(TagEnum.troop_factory))
		{
			if (factory.pm == pm)
			{
				camp = factory;
				break;
			}
		}
		if (camp == null)
		{
			return;
		}
		foreach (KeyValuePair<TagEnum, int> spent in pm.TakeRetrainArmy())
		{
			for (int i = 0; i < spent.Value; i++)
			{
				AddTroopToSimulation(camp, spent.Key, TroopCampHelper.MethodToFormation.MOVE, false, null);
			}
		}
		Main.GetInstance().UpdateEntity(camp, null);
	}

	/// <summary>
	/// The embassy holds the defender's coalition troops: one of each coalition type at its level.
	/// </summary>
	public static void SyncEmbassy(PlayerModel defender, Dictionary<TagEnum, int> coalitionTypeAndLevels)
	{
		EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		if (embassy == null)
		{
			return;
		}
		List<TroopModel> troops = embassy.GetTroops();
		troops.Clear();
		if (coalitionTypeAndLevels == null)
		{
			return;
		}
		foreach (KeyValuePair<TagEnum, int> coalition in coalitionTypeAndLevels)
		{
			if (coalition.Value > 0)
			{
				troops.Add(new TroopModel(coalition.Key, coalition.Value, defender.GetNation(), 1, 0, -1));
			}
		}
	}

	/// <summary>
	/// While the blessing event runs, the traps at home are refilled for free after a battle.
	/// </summary>
	public static void ApplyTrapBlessing()
	{
		if (!GlobalVars.BlessingEventActive || !Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec != null && ec.pm == Main.GetInstance().pm && ec.GetActivationHelper() != null)
			{
				ec.GetActivationHelper().FreeFill();
			}
		}
	}

	public static void AddProcessAttackerCoalitionWarBattleStats()
	{
		LogCoalitionWarBattle("attacker", Main.GetInstance().battleMgr.GetAttackerModel());
	}

	public static void AddProcessDefenderCoalitionWarBattleStats()
	{
		LogCoalitionWarBattle("defender", Main.GetInstance().battleMgr.GetDefenderModel());
	}

	private static void LogCoalitionWarBattle(string side, PlayerModel pm)
	{
		if (pm != null)
		{
			DBG.Log("[CoalitionWar] " + side + " " + pm.id.id + " coalitions: " + JsonSerialize(pm.sm.GetActiveCoalitionsAndLevels()));
		}
	}

	/// <summary>
	/// Compares, per entity type, the entities in the simulation with the number created since
	/// the world was loaded; counts gives the simulation's numbers.
	/// </summary>
	public static bool ValidateBuildingCounts(out Dictionary<TagEnum, int> counts)
	{
		counts = new Dictionary<TagEnum, int>();
		foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation())
		{
			if (ec != null)
			{
				int count;
				counts.TryGetValue(ec.entityId, out count);
				counts[ec.entityId] = count + 1;
			}
		}
		bool matches = true;
		foreach (KeyValuePair<TagEnum, int> count in counts)
		{
			if (count.Value > EntityController.GetCountByType(count.Key))
			{
				matches = false;
			}
		}
		return matches;
	}

	/// <summary>
	/// Reports the types whose simulation count is above the created count.
	/// </summary>
	public static void RepairBuildingCounts(Dictionary<TagEnum, int> counts)
	{
		foreach (KeyValuePair<TagEnum, int> count in counts)
		{
			int created = EntityController.GetCountByType(count.Key);
			if (count.Value > created)
			{
				ForceSplunkLog("building count mismatch " + count.Key + ": " + count.Value + " in world, " + created + " created", false, DBG.LogSeverity.WARN);
			}
		}
	}

	/// <summary>
	/// A free spot for the entity's footprint, searched in growing squares around start. Returns
	/// false (and start) when the world has none.
	/// </summary>
	public static bool FindCanPlaceSpot(EntityController entity, out Vector3 position, Vector3 start)
	{
		position = new Vector3(Mathf.Round(start.x), Mathf.Round(start.y), 0f);
		if (m_world == null)
		{
			return false;
		}
		int maxRing = Mathf.Max(m_world.Width, m_world.Height);
		for (int ring = 0; ring <= maxRing; ring++)
		{
			for (int dy = -ring; dy <= ring; dy++)
			{
				for (int dx = -ring; dx <= ring; dx++)
				{
					if (Mathf.Abs(dx) != ring && Mathf.Abs(dy) != ring)
					{
						continue;
					}
					Vector3 candidate = new Vector3(position.x + dx, position.y + dy, 0f);
					if (IsSpotFree(entity, candidate))
					{
						position = candidate;
						return true;
					}
				}
			}
		}
		return false;
	}

	private static bool IsSpotFree(EntityController entity, Vector3 candidate)
	{
		int startx, endx, starty, endy;
		m_world.GetEntityExtents(candidate, entity.isobody.box, out startx, out endx, out starty, out endy);
		int blocking = (int)(World.GridCode.Blocked | World.GridCode.Building | World.GridCode.Wall | World.GridCode.StartBuilding | World.GridCode.Unplayable | World.GridCode.Gate);
		for (int y = starty; y <= endy; y++)
		{
			for (int x = startx; x <= endx; x++)
			{
				if (!m_world.IsValid(x, y) || (m_world.GetCodes(x, y) & blocking) != 0)
				{
					return false;
				}
				foreach (EntityController other in m_world.GetEntities(x, y))
				{
					if (other != entity)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Damages everything of other owners within radius of position by amount.
	/// </summary>
	public static void DoAoeDamage(SpellEffectConfig effect, TagEnum source, float amount, float radius, Vector3 position, PlayerModel attacker)
	{
		if (m_world == null)
		{
			return;
		}
		Vector3 center = GetWorldCoordinatesOfPosition(position);
		using (ReleasableList<EntityController> hit = m_world.GetAllInAreaOfType((int)center.x, (int)center.y, Mathf.CeilToInt(radius), TagEnum.NULL))
		{
			foreach (EntityController ec in hit.List)
			{
				if (ec != null && ec.pm != attacker && !ec.IsDead())
				{
					ec.TakeDamage(amount);
				}
			}
		}
	}

	public static int GetHighestGarrisonDefenderLevel()
	{
		return Main.GetInstance().pm.GetTroopLevel(TagEnum.defender_soldier);
	}

	public static int GetHighestForestDefenderLevel()
	{
		return Main.GetInstance().pm.GetTroopLevel(TagEnum.defender_cavalry);
	}

	public static int GetHighestHeavyTankDefenderLevel()
	{
		return Main.GetInstance().pm.GetTroopLevel(TagEnum.defender_heavytank);
	}

	public static int GetHighestMercIndustrialHeavyTankDefenderLevel()
	{
		return Main.GetInstance().pm.GetTroopLevel(TagEnum.defender_merc_industrial_heavytank);
	}

	public static int GetHighestUniqueUnitDefenderLevel()
	{
		PlayerModel pm = Main.GetInstance().pm;
		return Mathf.Max(pm.GetTroopLevel(TagEnum.defender_unique_soldier), Mathf.Max(pm.GetTroopLevel(TagEnum.defender_unique_archer), pm.GetTroopLevel(TagEnum.defender_unique_cavalry)));
	}

	/// <summary>
	/// The players' own oil counts once they hold any.
	/// </summary>
	public static bool ShouldShowOil()
	{
		PlayerModel pm = Main.GetInstance().pm;
		return pm.GetTotalStat(TagEnum.OIL) > 0 || pm.GetTotalStat(TagEnum.PAID_OIL) > 0;
	}

	/// <summary>
	/// A top-quality artifact may be on show only once: true when another artifact of that name
	/// (not the one it replaces) is on show in the same wing and category.
	/// </summary>
	public static bool IsLegendaryDuplicate(Artifact selected, Artifact original)
	{
		if (selected == null || selected.quality != ArtifactQuality.PRISTINE)
		{
			return false;
		}
		foreach (Artifact shown in Main.GetInstance().pm.sm.GetActiveArtifacts(selected.wing, selected.category, ArtifactRegion.ALL))
		{
			if (shown != null && shown != selected && shown != original && shown.displayName == selected.displayName)
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Names and ids

	/// <summary>
	/// Tech ids end in their level, e.g. "TECH_vault_oil_capacity_3" gives 3; no number gives 1.
	/// </summary>
	public static int GetLevelFromTechID(string techId)
	{
		int level;
		int index = (techId != null) ? techId.LastIndexOf('_') : -1;
		if (index >= 0 && int.TryParse(techId.Substring(index + 1), out level))
		{
			return level;
		}
		return 1;
	}

	public static string GetUnitSpriteName(TagEnum type, int level, string suffix)
	{
		return Tag.GetStringFromTag(type) + "_" + level + suffix;
	}

	public static string GetDamageBonusTargetTextId(TroopLevelConfig levelConfig)
	{
		return "damage_bonus_vs_" + Tag.GetStringFromTag(levelConfig.damageBonusTarget);
	}

	/// <summary>
	/// The embassy's recipe for a coalition is named after the coalition type.
	/// </summary>
	public static string GetCoalitionRecipeName(TagEnum coalitionType)
	{
		return Tag.GetStringFromTag(coalitionType);
	}

	/// <summary>
	/// A splash URL may hold "{0}" for the device's art quality.
	/// </summary>
	public static string GetSpecificSplashUrl(string url)
	{
		if (string.IsNullOrEmpty(url) || !url.Contains("{0}"))
		{
			return url;
		}
		return string.Format(url, BundleMgr.GetDeviceVariant().Quality.ToString().ToLower());
	}

	public static void SetArtifactTexture(UITexture icon, Artifact artifact)
	{
		icon.mainTexture = LoadResourceAndCacheBundle<Texture2D>("Artifacts/" + artifact.category.id, ".png");
	}

	#endregion

	#region World and camera

	public static void SetWorld(World world)
	{
		m_world = world;
	}

	/// <summary>
	/// Grid coordinates of an iso position (the world's centre is its offset).
	/// </summary>
	public static Vector3 GetWorldCoordinatesOfPosition(Vector3 position)
	{
		Vector2 offset = m_world.WorldOffset;
		return new Vector3(position.x + offset.x, position.y + offset.y, position.z);
	}

	public static Vector3 Waypoint2World(Vector3 isoPosition)
	{
		return GetWorldCoordinatesOfPosition(isoPosition);
	}

	/// <summary>
	/// Distance from the attacker to the edge of a target extentsX wide (0 when inside).
	/// </summary>
	public static float GetDistanceFromObjectBoundry(float extentsX, Vector3 targetPos, Vector3 attackerPos)
	{
		return Mathf.Max(0f, Vector3.Distance(targetPos, attackerPos) - extentsX);
	}

	/// <summary>
	/// An aircraft enters from the map's edge on the side of its drop point.
	/// </summary>
	public static Vector3 GetPlaneDestination(Vector3 position)
	{
		Vector3 direction = new Vector3(position.x, position.y, 0f);
		direction = (direction == Vector3.zero) ? new Vector3(1f, 0f, 0f) : direction.normalized;
		return direction * m_world.GetHalfGameMapSize();
	}

	/// <summary>
	/// The iso point (on the ground) at the centre of the main camera.
	/// </summary>
	public static Vector3 GetCameraIsoPosition()
	{
		if (Camera.main == null)
		{
			return Vector3.zero;
		}
		Vector3 screen = Camera.main.transform.position;
		return new Vector3(screen.y + screen.x * 0.5f, screen.y - screen.x * 0.5f, 0f);
	}

	public static void LookAt(EntityController ec)
	{
		CenterCameraOnIsoPosition(ec.isobody.position, null);
	}

	public static void CenterCameraOnIsoPosition(Vector3 isoPosition, Action onComplete)
	{
		if (Camera.main != null)
		{
			Vector3 screen = IsoTransform.iso2Screen(isoPosition);
			Transform cameraTransform = Camera.main.transform;
			cameraTransform.position = new Vector3(screen.x, screen.y, cameraTransform.position.z);
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Entering a world ends zoomed to the default zoom; nothing is animated here.
	/// </summary>
	public static void DoEnterWorldZoomIn(Action onComplete)
	{
		CameraHelper.OrthographicSize = GlobalVars.CAMERA_DEFAULT_ZOOM;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	#endregion

	#region Game objects

	public static void Parent(GameObject child, GameObject parent)
	{
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = Vector3.zero;
		child.transform.localScale = Vector3.one;
		child.layer = parent.layer;
	}

	public static void EnableGameObject(GameObject go)
	{
		if (go != null)
		{
			go.SetActive(true);
		}
	}

	public static void DisableGameObject(GameObject go)
	{
		if (go != null)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// A hidden pick with the icon, on a child of the entity; its owner shows it when it applies.
	/// </summary>
	public static GuitarPickController AttachGuitarpickToGameObject(EntityController ec, GuitarPick.Icon icon)
	{
		GameObject pickObject = new GameObject("GuitarPick");
		Parent(pickObject, ec.gameObject);
		GuitarPickController pick = pickObject.AddComponent<GuitarPickController>();
		pick.icon = icon;
		pickObject.SetActive(false);
		return pick;
	}

	/// <summary>
	/// Drops the caches Util keeps (loaded resources, sorted sprites, debug drawings).
	/// </summary>
	public static void FlushAllPools()
	{
		m_resourceCache.Clear();
		m_sortedSprites.Clear();
		foreach (List<GameObject> drawings in m_debugDraws.Values)
		{
			foreach (GameObject drawing in drawings)
			{
				UnityEngine.Object.Destroy(drawing);
			}
		}
		m_debugDraws.Clear();
	}

	public static void OnLowMemoryNotification()
	{
		m_resourceCache.Clear();
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	public static void ResetDebugReferenceTracker()
	{
		m_debugHashes.Clear();
	}

	#endregion

	#region Timing

	/// <summary>
	/// Runs on runner when given (so it ends with it), else on Main.
	/// </summary>
	public static void WaitSeconds(float seconds, Action onComplete, MonoBehaviour runner = null)
	{
		(runner != null ? runner : Main.GetInstance()).StartCoroutine(WaitSecondsRoutine(seconds, onComplete));
	}

	public static void WaitForNextFrame(Action onComplete)
	{
		Main.GetInstance().StartCoroutine(WaitFramesRoutine(1, onComplete));
	}

	/// <summary>
	/// NGUI lays out what was opened this frame on the next one; this waits for that.
	/// </summary>
	public static void WaitForUI(Action onComplete)
	{
		Main.GetInstance().StartCoroutine(WaitFramesRoutine(1, onComplete));
	}

	private static IEnumerator WaitSecondsRoutine(float seconds, Action onComplete)
	{
		yield return new WaitForSeconds(seconds);
		onComplete();
	}

	private static IEnumerator WaitFramesRoutine(int frames, Action onComplete)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
		onComplete();
	}

	public static double Clamp(double value, double max)
	{
		return Math.Max(0.0, Math.Min(value, max));
	}

	public static bool IsEven(int value)
	{
		return (value & 1) == 0;
	}

	#endregion

	#region Random

	public static void InitPRNG()
	{
		m_random = new System.Random(Environment.TickCount);
	}

	public static void SetGlobalRandomSeed(int seed)
	{
		m_random = new System.Random(seed);
	}

	/// <summary>
	/// Battles draw from the seeded sequence so a replay draws the same numbers; draws are counted
	/// per frame in randomCounter to find where two runs part.
	/// </summary>
	public static float RandomFloatBetweenForBattle(float min, float max)
	{
		int frame = Time.frameCount;
		int count;
		randomCounter.TryGetValue(frame, out count);
		randomCounter[frame] = count + 1;
		return min + (float)m_random.NextDouble() * (max - min);
	}

	#endregion

	#region Errors and popups

	/// <summary>
	/// Logs for the log server even when server logging is off; flushNow sends the batch at once.
	/// </summary>
	public static void ForceSplunkLog(string message, bool flushNow, DBG.LogSeverity severity = DBG.LogSeverity.INFO)
	{
		bool writeToSplunk = GlobalVars.WriteToSplunk;
		GlobalVars.WriteToSplunk = true;
		DBG.Log(message, severity, DBG.Category.Server);
		GlobalVars.WriteToSplunk = writeToSplunk;
		if (flushNow)
		{
			DBG.ProcessSplunkBatch();
		}
	}

	/// <summary>
	/// Only the first unhandled exception after a world load is reported.
	/// </summary>
	public static void OnUnhandledException(string text)
	{
		if (m_onUnhandledExceptionCalled)
		{
			return;
		}
		m_onUnhandledExceptionCalled = true;
		ForceSplunkLog(text, true, DBG.LogSeverity.SEVERE);
	}

	public static void ResetUnhandledExceptionBool()
	{
		m_onUnhandledExceptionCalled = false;
	}

	public static void ShowNetworkErrorPopup(string errorType, string errorLog)
	{
		Main main = Main.GetInstance();
		DBG.Log("Network error " + errorType + ": " + errorLog, DBG.LogSeverity.ERROR, DBG.Category.Server);
		WinMgr.GetInstance().ShowConfirmPopup(main.miscMessagesMgr.GetWithLoc("error_connection_title"), main.miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + main.miscMessagesMgr.GetWithLoc("settings_win_player_id") + main.pid, new Action(main.SoftReset), main.miscMessagesMgr.GetWithLoc("action_try_again"));
	}

	public static void RaisePopup_Warn(string reason)
	{
		MiscMessageMgr loc = Main.GetInstance().miscMessagesMgr;
		WinMgr.GetInstance().ShowConfirmPopup(loc.GetWithLoc("ban_warning_title"), loc.GetWithLoc(reason), null, loc.GetWithLoc("action_ok"));
	}

	/// <summary>
	/// The ban lasts hours more; the game closes when the popup is confirmed.
	/// </summary>
	public static void RaisePopup_TempBan(string reason, double hours)
	{
		MiscMessageMgr loc = Main.GetInstance().miscMessagesMgr;
		string body = loc.GetWithLoc(reason) + "\n" + string.Format(loc.GetWithLoc("ban_temp_duration"), Math.Ceiling(hours));
		WinMgr.GetInstance().ShowConfirmPopup(loc.GetWithLoc("ban_temp_title"), body, new Action(Main.GetInstance().CloseApplication), loc.GetWithLoc("action_ok"));
	}

	public static void RaisePopup_PermaBan(string reason)
	{
		MiscMessageMgr loc = Main.GetInstance().miscMessagesMgr;
		WinMgr.GetInstance().ShowConfirmPopup(loc.GetWithLoc("ban_perma_title"), loc.GetWithLoc(reason), new Action(Main.GetInstance().CloseApplication), loc.GetWithLoc("action_ok"));
	}

	#endregion
}
