/*
 * Initialize walks the config document's root once. The entity, troop, spell and nation readers go
 * first; then each section here is read by finding its node and that node's entry children,
 * building one config per entry. List tables keep document order. Dictionary tables are keyed per
 * entry, so a later entry with the same key replaces an earlier one. Lists are appended to without
 * being cleared. GetFromServer and PopulateLeagueRatings later merge server values into the
 * coalition costs and league ratings.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The game's configuration, filled from the config document by Initialize: the entity, troop,
/// spell and nation tables (kept by those classes), and the achievements, quests, techs, bundles,
/// artifacts, promotions, deals, treasure passes, player levels and bonuses held here. A section
/// missing from the document leaves its table empty.
/// </summary>
public class GameConfig
{
	/// <summary>
	/// &lt;level xp&gt; with &lt;delta&gt; rewards: the total XP that reaches the next player level.
	/// </summary>
	public class PlayerLevelConfig
	{
		/// <summary>
		/// The xp attribute is read with 0 as the fallback, and rewards holds every delta entry
		/// under the level node.
		/// </summary>
		public int xp;
		public List<DeltaConfig> rewards;

		public PlayerLevelConfig(BXmlNode node)
		{
			xp = EntityConfig.ReadInt(node, "xp", 0);
			rewards = DeltaConfig.ReadAll(node);
		}
	}

	/// <summary>
	/// &lt;category id displayName sprite/&gt; entries of the artifact categories.
	/// </summary>
	public class ArtifactDisplayConfig
	{
		private Dictionary<string, string> m_displayNames = new Dictionary<string, string>();
		private Dictionary<string, string> m_spriteNames = new Dictionary<string, string>();

		public void Add(BXmlNode node)
		{
			string id = EntityConfig.ReadString(node, "id", string.Empty);
			// A category without displayName stores its own id as the name. An entry without id is
			// stored under the empty string, and a repeated id overwrites both names.
			m_displayNames[id] = EntityConfig.ReadString(node, "displayName", id);
			m_spriteNames[id] = EntityConfig.ReadString(node, "sprite", string.Empty);
		}

		public string GetCategoryDisplayName(ArtifactCategory category)
		{
			string name;
			// The stored name, or the bare category id for a category never read, is passed to
			// GetWithLoc, and that result is returned.
			return Main.GetInstance().miscMessagesMgr.GetWithLoc(m_displayNames.TryGetValue(category.id, out name) ? name : category.id);
		}

		public string GetCategorySpriteName(ArtifactCategory category)
		{
			string sprite;
			// An unknown category gives an empty string, never null, so callers need not
			// null-check the sprite name.
			return m_spriteNames.TryGetValue(category.id, out sprite) ? sprite : string.Empty;
		}
	}

	/// <summary>
	/// &lt;coalition id cost/&gt; entries: what forming each coalition costs; the server may send
	/// newer costs.
	/// </summary>
	public class CoalitionConfig
	{
		public Dictionary<string, int> costs = new Dictionary<string, int>();

		/// <summary>
		/// Server costs are merged: each sent key is added or overwritten, and coalitions the
		/// server leaves out keep the cost read from the document.
		/// </summary>
		public void GetFromServer(Dictionary<string, object> serverCosts)
		{
			if (serverCosts == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object> cost in serverCosts)
			{
				// A value Convert.ToInt32 cannot convert throws, and the keys before it stay
				// updated.
				costs[cost.Key] = Convert.ToInt32(cost.Value);
			}
		}
	}

	/// <summary>
	/// &lt;worldWar debugMode/&gt;.
	/// </summary>
	public class WorldWarConfig
	{
		public bool debugMode;
	}

	public List<AchievementConfig> achievements = new List<AchievementConfig>();
	public List<QuestMgr.QuestConfig> quests = new List<QuestMgr.QuestConfig>();
	public List<QuestMgr.QuestConfig> timedQuests = new List<QuestMgr.QuestConfig>();
	public List<BundleConfig> bundles = new List<BundleConfig>();
	public Dictionary<string, TechConfig> techs = new Dictionary<string, TechConfig>();
	public Dictionary<string, ArtifactModifierConfig> artifactModifierConfigs = new Dictionary<string, ArtifactModifierConfig>();
	public ArtifactDisplayConfig artifactDisplayConfig = new ArtifactDisplayConfig();
	public CoalitionConfig coalitionConfig = new CoalitionConfig();
	public WorldWarConfig worldWarConfig = new WorldWarConfig();
	public Dictionary<string, PromoConfig> promoConfigs = new Dictionary<string, PromoConfig>();
	public Dictionary<string, PromoConfig> saleConfigs = new Dictionary<string, PromoConfig>();
	public Dictionary<string, PromoConfig> conditionalSaleConfigs = new Dictionary<string, PromoConfig>();
	/// <summary>
	/// Each of these three is null when its node is missing from the document.
	/// </summary>
	public PromoConfig ageUpDealConfig;
	public PromoConfig supplyDropEventPromoConfig;
	public PromoConfig treasurePassPromoConfig;
	public List<SpecialDealConfig> specialDeals = new List<SpecialDealConfig>();
	public Dictionary<string, TreasurePassEventConfig> treasurePassEventConfigs = new Dictionary<string, TreasurePassEventConfig>();
	public List<PlayerLevelConfig> playerLevels = new List<PlayerLevelConfig>();
	/// <summary>
	/// Maps a nation's id tag to every delta entry under that nation's node.
	/// </summary>
	public Dictionary<TagEnum, List<DeltaConfig>> nationBonuses = new Dictionary<TagEnum, List<DeltaConfig>>();
	public Dictionary<int, List<DeltaConfig>> alliancePerks = new Dictionary<int, List<DeltaConfig>>();
	/// <summary>
	/// &lt;buyout resource perGem/&gt;: the baseline number of a resource one gem buys.
	/// </summary>
	public Dictionary<TagEnum, int> buyoutRates = new Dictionary<TagEnum, int>();
	public Dictionary<string, List<RailsMgr.Step>> rails = new Dictionary<string, List<RailsMgr.Step>>();
	/// <summary>
	/// The rating each league starts at, by league id, as the server ranks them.
	/// </summary>
	public Dictionary<string, double> leagueRatings = new Dictionary<string, double>();

	/// <summary>
	/// Returns null, not an empty collection, when the section node is missing, and every caller
	/// checks for null before looping.
	/// </summary>
	private static BXmlNodeCollection Entries(BXmlNode root, string section, string entry)
	{
		BXmlNode node = root.FindChild(section);
		return node == null ? null : node.FindChildren(entry);
	}

	private static PromoConfig ReadPromo(BXmlNode root, string name)
	{
		BXmlNode node = root.FindChild(name);
		return node == null ? null : new PromoConfig(node);
	}

	private static void ReadPromos(BXmlNode root, string section, Dictionary<string, PromoConfig> target)
	{
		// A promo whose id repeats within a section replaces the earlier one.
		BXmlNodeCollection nodes = Entries(root, section, "promo");
		if (nodes != null)
		{
			foreach (BXmlNode node in nodes)
			{
				PromoConfig promo = new PromoConfig(node);
				target[promo.id] = promo;
			}
		}
	}

	public static void Initialize(GameConfig config, BXmlDocument doc)
	{
		BXmlNode root = doc.Root;
		EntityConfig.Init(root);
		TroopConfig.Init(root);
		SpellConfig.Init(root);
		NationConfig.Init(root);

		BXmlNodeCollection nodes;
		// Each section assigns nodes inside the condition, so a missing section skips its loop.
		// List sections append in document order.
		if ((nodes = Entries(root, "achievements", "achievement")) != null)
		{
			foreach (BXmlNode node in nodes) config.achievements.Add(new AchievementConfig(node));
		}
		if ((nodes = Entries(root, "quests", "quest")) != null)
		{
			foreach (BXmlNode node in nodes) config.quests.Add(new QuestMgr.QuestConfig(node));
		}
		if ((nodes = Entries(root, "timedQuests", "quest")) != null)
		{
			foreach (BXmlNode node in nodes) config.timedQuests.Add(new QuestMgr.QuestConfig(node));
		}
		if ((nodes = Entries(root, "bundles", "bundle")) != null)
		{
			foreach (BXmlNode node in nodes) config.bundles.Add(new BundleConfig(node));
		}
		if ((nodes = Entries(root, "techs", "tech")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				TechConfig tech = new TechConfig(node);
				config.techs[tech.id] = tech;
			}
		}
		if ((nodes = Entries(root, "artifactModifiers", "artifactModifier")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				ArtifactModifierConfig modifier = new ArtifactModifierConfig(node);
				config.artifactModifierConfigs[modifier.id] = modifier;
			}
		}
		if ((nodes = Entries(root, "artifactCategories", "category")) != null)
		{
			foreach (BXmlNode node in nodes) config.artifactDisplayConfig.Add(node);
		}
		if ((nodes = Entries(root, "coalitions", "coalition")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				// An entry with no id is stored under the empty string, and a missing cost stores
				// 0. Costs sent later through GetFromServer overwrite these.
				config.coalitionConfig.costs[EntityConfig.ReadString(node, "id", string.Empty)] = EntityConfig.ReadInt(node, "cost", 0);
			}
		}
		BXmlNode worldWar = root.FindChild("worldWar");
		if (worldWar != null)
		{
			config.worldWarConfig.debugMode = EntityConfig.ReadBool(worldWar, "debugMode");
		}
		ReadPromos(root, "promos", config.promoConfigs);
		ReadPromos(root, "sales", config.saleConfigs);
		ReadPromos(root, "conditionalSales", config.conditionalSaleConfigs);
		// Each single promo field is reassigned on every call, so it becomes null when its node is
		// missing, even if an earlier call set it.
		config.ageUpDealConfig = ReadPromo(root, "ageUpDeal");
		config.supplyDropEventPromoConfig = ReadPromo(root, "supplyDropEventPromo");
		config.treasurePassPromoConfig = ReadPromo(root, "treasurePassPromo");
		if ((nodes = Entries(root, "specialDeals", "specialDeal")) != null)
		{
			foreach (BXmlNode node in nodes) config.specialDeals.Add(new SpecialDealConfig(node));
		}
		if ((nodes = Entries(root, "treasurePassEvents", "treasurePassEvent")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				TreasurePassEventConfig pass = new TreasurePassEventConfig(node);
				config.treasurePassEventConfigs[pass.id] = pass;
			}
		}
		if ((nodes = Entries(root, "playerLevels", "level")) != null)
		{
			foreach (BXmlNode node in nodes) config.playerLevels.Add(new PlayerLevelConfig(node));
		}
		if ((nodes = Entries(root, "nations", "nation")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				// When two nation nodes share an id tag, the last one's deltas are kept.
				config.nationBonuses[EntityConfig.ReadTag(node, "id")] = DeltaConfig.ReadAll(node);
			}
		}
		if ((nodes = Entries(root, "alliancePerks", "level")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				config.alliancePerks[EntityConfig.ReadInt(node, "n", 0)] = DeltaConfig.ReadAll(node);
			}
		}
		if ((nodes = Entries(root, "buyouts", "buyout")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				// For example, a buyout with perGem 50 records that one gem buys 50 of that
				// resource; a missing perGem records 0.
				config.buyoutRates[EntityConfig.ReadTag(node, "resource")] = EntityConfig.ReadInt(node, "perGem", 0);
			}
		}
		// The whitelist is static and shared, unlike the rails table on this instance, so it is
		// cleared before reading to drop rails from any earlier config.
		RailsMgr.SoftPromptWhiteList.Clear();
		if ((nodes = Entries(root, "rails", "rail")) != null)
		{
			foreach (BXmlNode node in nodes)
			{
				// A soft-prompt rail is listed by id here, and it is also stored with its steps
				// below like any other rail.
				if (EntityConfig.ReadBool(node, "softPrompt"))
				{
					RailsMgr.SoftPromptWhiteList.Add(EntityConfig.ReadString(node, "id", string.Empty));
				}
				List<RailsMgr.Step> steps = new List<RailsMgr.Step>();
				foreach (BXmlNode step in node.FindChildren("step"))
				{
					steps.Add(new RailsMgr.Step(step));
				}
				config.rails[EntityConfig.ReadString(node, "id", string.Empty)] = steps;
			}
		}
	}

	/// <summary>
	/// Takes the league ratings the server sends: league id to starting rating.
	/// </summary>
	public static void PopulateLeagueRatings(GameConfig config, Dictionary<string, object> rankingData)
	{
		foreach (KeyValuePair<string, object> league in rankingData)
		{
			config.leagueRatings[league.Key] = Convert.ToDouble(league.Value);
		}
	}
}
