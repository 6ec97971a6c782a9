using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A player's state: id, persistent stats (resources, progress flags, troop levels), lifetime
/// quest stats, non-persistent bonuses (nation, museum, mastery, alliance, techs) that are rebuilt
/// on every world load, the stat manager `sm` (museum and university), spells, retrain lists and
/// the tracked conditional sales. GetSaveData/LoadData give and take the JSON-able save.
/// </summary>
public class PlayerModel
{
	public class Attributes
	{
		public Dictionary<string, string> attribs = new Dictionary<string, string>();
	}

	public class League
	{
		public int id = -1;
		public int division = -1;
		public int season = -1;
	}

	/// <summary>
	/// The alliance side of the model: alliance chat and, in a replay snapshot, the defensive
	/// coalitions the defender had.
	/// </summary>
	public class ClanModel
	{
		public Dictionary<TagEnum, int> defensiveCoalitions = new Dictionary<TagEnum, int>();
		private bool m_chatUpdating;
		private bool m_chatConnected;
		private int m_allianceId;

		public void StartUpdates(int allianceId)
		{
			m_chatUpdating = true;
			m_allianceId = allianceId;
			m_chatConnected = Cyletix.Chat.CTChat.Connect(allianceId);
		}

		public void PostMessage(string message)
		{
			Cyletix.Chat.CTChat.Post(m_allianceId, message);
		}

		public bool IsChatConnected()
		{
			return m_chatUpdating && m_chatConnected;
		}

		public Dictionary<TagEnum, int> GetDefensiveCoalitionTypeAndLevels()
		{
			return new Dictionary<TagEnum, int>(defensiveCoalitions);
		}
	}

	private const string AGE_KEY = "AGE";
	private const double REPLAY_SHARE_COOLDOWN = 300.0;
	private const int STAR_BONUS_TARGET = 10;
	private const double STAR_BONUS_COOLDOWN = 24 * 60 * 60;

	public PlayerID id = new PlayerID();
	public Attributes attribs = new Attributes();
	public StatManager sm;
	public ClanModel cm = new ClanModel();
	public Clan2 Alliance;

	private bool m_loaded;
	private Dictionary<TagEnum, int> m_stats = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_nonPersistent = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_lifetimeStats = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_cloudChunk = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_troopLevels = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_spellInventory = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_spellsSpent = new Dictionary<TagEnum, int>();
	private HashSet<TagEnum> m_spellsUsed = new HashSet<TagEnum>();
	private Dictionary<TagEnum, int> m_retrainArmy = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_retrainSpells = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_battleConsumption = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_commandPostLoot = new Dictionary<TagEnum, int>();
	private Dictionary<string, ConditionalInfo> m_conditionals = new Dictionary<string, ConditionalInfo>();
	private TagEnum m_nation;
	private League m_league;
	private int m_allianceLevel;
	private int m_lastUniqueId;
	private int m_lastRewardedLevel;
	private int m_retrainVideoViews;
	private int m_dailyVideosWatched;
	private int m_dailyVideosCompleted;
	private double m_dailyVideoResetTime;
	private int m_starBonusProgress;
	private double m_starBonusCooldownEnd;
	private double m_replayShareTime;
	private double m_startTime;
	private double m_timeWarp;
	private double m_treatyEndTime;

	public PlayerModel()
	{
		sm = new StatManager(this);
		PlayerModelReset();
	}

	/// <summary>
	/// Back to a fresh player with the same id; the model counts as loaded again only after
	/// LoadData or InitStartTime.
	/// </summary>
	public void PlayerModelReset()
	{
		m_loaded = false;
		attribs = new Attributes();
		attribs.attribs[AGE_KEY] = "1";
		sm.Reset();
		cm = new ClanModel();
		Alliance = null;
		m_stats.Clear();
		m_nonPersistent.Clear();
		m_lifetimeStats.Clear();
		m_cloudChunk.Clear();
		m_troopLevels.Clear();
		m_spellInventory.Clear();
		m_spellsSpent.Clear();
		m_spellsUsed.Clear();
		m_retrainArmy.Clear();
		m_retrainSpells.Clear();
		m_battleConsumption.Clear();
		m_commandPostLoot.Clear();
		m_conditionals.Clear();
		m_nation = TagEnum.DEFAULT;
		m_league = new League();
		m_allianceLevel = 0;
		m_lastUniqueId = 0;
		m_lastRewardedLevel = 1;
		m_retrainVideoViews = 0;
		m_dailyVideosWatched = 0;
		m_dailyVideosCompleted = 0;
		m_dailyVideoResetTime = 0;
		m_starBonusProgress = 0;
		m_starBonusCooldownEnd = 0;
		m_replayShareTime = 0;
		m_startTime = 0;
		m_timeWarp = 0;
		m_treatyEndTime = 0;
	}

	public bool HasBeenLoaded()
	{
		return m_loaded;
	}

	public PlayerID GetPlayerID()
	{
		return id;
	}

	/// <summary>
	/// A new player starts here.
	/// </summary>
	public void InitStartTime()
	{
		m_startTime = Main.getUnwarpedTime();
		m_loaded = true;
	}

	#region Stats

	private static int Get(Dictionary<TagEnum, int> table, TagEnum key)
	{
		int value;
		table.TryGetValue(key, out value);
		return value;
	}

	private static void Add(Dictionary<TagEnum, int> table, TagEnum key, int amount)
	{
		table[key] = Get(table, key) + amount;
	}

	public int GetTotalStat(TagEnum stat)
	{
		return Get(m_stats, stat) + Get(m_nonPersistent, stat);
	}

	/// <summary>
	/// The capacity for a stat: what the owner's built entities capping that stat hold, plus any
	/// bonus to it. 0 when nothing caps the stat, which then has no limit.
	/// </summary>
	public int GetTotalMaxStat(TagEnum stat)
	{
		int max = 0;
		Main main = Main.GetInstance();
		if (main != null && main.GetObjectsInSimulation() != null)
		{
			foreach (EntityController ec in main.GetObjectsInSimulation())
			{
				if (ec != null && ec.pm == this && ec.CapStat() == stat && ec.IsConstructed())
				{
					max += ec.GetStats().Get(stat);
				}
			}
		}
		return max;
	}

	public bool CanHoldMoreResource(TagEnum stat)
	{
		int max = GetTotalMaxStat(stat);
		return max <= 0 || GetTotalStat(stat) < max;
	}

	/// <summary>
	/// Adds up to the capacity and returns the part that did not fit (0 for an uncapped stat).
	/// </summary>
	public int SimAdd(TagEnum stat, int amount)
	{
		int added = amount;
		int max = GetTotalMaxStat(stat);
		if (max > 0 && amount > 0)
		{
			added = Math.Min(amount, Math.Max(0, max - GetTotalStat(stat)));
		}
		AddPersistent(stat, added);
		return amount - added;
	}

	public void SimSubtract(TagEnum stat, int amount)
	{
		AddPersistent(stat, -amount);
	}

	public void DebugSetResource(TagEnum stat, int value)
	{
		AddPersistent(stat, value - Get(m_stats, stat));
	}

	private void AddPersistent(TagEnum stat, int amount)
	{
		Add(m_stats, stat, amount);
		Add(m_cloudChunk, stat, amount);
	}

	public void AddNonPersistent(TagEnum stat, int amount)
	{
		Add(m_nonPersistent, stat, amount);
	}

	public void SubtractNonPersistent(TagEnum stat, int amount = 1)
	{
		Add(m_nonPersistent, stat, -amount);
	}

	public void ResetNonPersistentStats()
	{
		m_nonPersistent.Clear();
		sm.OnNonPersistentStatsReset();
	}

	/// <summary>
	/// The changes to the persistent stats since the player model was last sent.
	/// </summary>
	public void ClearCloudChunk()
	{
		m_cloudChunk.Clear();
	}

	public int GetLifetimeQuestStat(TagEnum stat)
	{
		return Get(m_lifetimeStats, stat);
	}

	public void SetLifetimeQuestStat(TagEnum stat, int value)
	{
		m_lifetimeStats[stat] = value;
	}

	public void ValidatePersistentXP()
	{
		if (Get(m_stats, TagEnum.XP) < 0)
		{
			DebugSetResource(TagEnum.XP, 0);
		}
	}

	#endregion

	#region Level and age

	/// <summary>
	/// Total XP needed to reach level index + 2, from the config's player levels.
	/// </summary>
	private static int LevelThreshold(int index)
	{
		List<GameConfig.PlayerLevelConfig> levels = Main.gameConfig.playerLevels;
		return index < 0 || levels.Count == 0 ? 0 : levels[Math.Min(index, levels.Count - 1)].xp;
	}

	public int GetLevel()
	{
		int level = 1;
		int xp = GetTotalStat(TagEnum.XP);
		foreach (GameConfig.PlayerLevelConfig config in Main.gameConfig.playerLevels)
		{
			if (xp >= config.xp)
			{
				level++;
			}
		}
		return level;
	}

	public int GetXPTowardsNextLevel()
	{
		return GetTotalStat(TagEnum.XP) - LevelThreshold(GetLevel() - 2);
	}

	public int GetXPForNextLevel()
	{
		int level = GetLevel();
		return LevelThreshold(level - 1) - LevelThreshold(level - 2);
	}

	/// <summary>
	/// Grants the rewards of every level reached since the last call, once each.
	/// </summary>
	public void DoPlayerLevelUpRewards()
	{
		int level = GetLevel();
		List<GameConfig.PlayerLevelConfig> levels = Main.gameConfig.playerLevels;
		for (int reached = m_lastRewardedLevel + 1; reached <= level; reached++)
		{
			if (reached - 2 < levels.Count)
			{
				foreach (DeltaConfig reward in levels[reached - 2].rewards)
				{
					SimAdd(reward.tag, reward.GetAmount());
				}
			}
		}
		m_lastRewardedLevel = Math.Max(m_lastRewardedLevel, level);
	}

	public int GetAge()
	{
		string age;
		int value;
		return attribs.attribs.TryGetValue(AGE_KEY, out age) && int.TryParse(age, out value) ? value : 1;
	}

	public bool IsInFTUE()
	{
		return GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) < 1;
	}

	public TagEnum GetNation()
	{
		return m_nation;
	}

	public void SetNation(TagEnum nation, bool save)
	{
		m_nation = nation;
		if (save)
		{
			Main.GetInstance().SavePlayerModel();
		}
	}

	public void LoadNonPersistentNationBonuses()
	{
		List<DeltaConfig> bonuses;
		if (Main.gameConfig.nationBonuses.TryGetValue(m_nation, out bonuses))
		{
			foreach (DeltaConfig bonus in bonuses)
			{
				AddNonPersistent(bonus.tag, bonus.GetAmount());
			}
		}
	}

	/// <summary>
	/// Nation, museum (wing by worldWar), mastery and alliance bonuses on top of the stats; callers
	/// reset the non-persistent stats first.
	/// </summary>
	public void LoadNonPersistentBonuses(bool worldWar = false)
	{
		LoadNonPersistentNationBonuses();
		sm.LoadNonPersistentMuseumBonuses(worldWar);
		sm.LoadNonPersistentMasteryBonuses();
		SyncAlliancePerks();
	}

	#endregion

	#region Troops and spells

	private static TagEnum StatFor(TagEnum troop, string suffix)
	{
		TagEnum stat = Tag.GetTagFromString(Tag.GetStringFromTag(troop) + suffix);
		return stat == TagEnum.Unknown ? TagEnum.NULL : stat;
	}

	/// <summary>
	/// A troop's level is its "&lt;troop&gt;_level" stat where the tag exists, so what a deal grants as
	/// that stat is the level; other troops keep their level in the model.
	/// </summary>
	public int GetTroopLevel(TagEnum troop)
	{
		TagEnum stat = StatFor(troop, "_level");
		return stat != TagEnum.NULL ? GetTotalStat(stat) : Get(m_troopLevels, troop);
	}

	public void UpgradeTroopLevel(TagEnum troop)
	{
		TagEnum stat = StatFor(troop, "_level");
		if (stat != TagEnum.NULL)
		{
			AddPersistent(stat, 1);
		}
		else
		{
			Add(m_troopLevels, troop, 1);
		}
	}

	public void UnlockTroop(TagEnum troop)
	{
		TagEnum unlocked = StatFor(troop, "_unlocked");
		if (unlocked != TagEnum.NULL && Get(m_stats, unlocked) < 1)
		{
			AddPersistent(unlocked, 1);
		}
		if (GetTroopLevel(troop) < 1)
		{
			UpgradeTroopLevel(troop);
		}
	}

	public void AddToSpellInventory(TagEnum spell)
	{
		Add(m_spellInventory, spell, 1);
	}

	/// <summary>
	/// A cast in a battle that saves: the spell leaves the inventory and is remembered for the
	/// retrain list.
	/// </summary>
	public void RemoveSpell(TagEnum spell)
	{
		if (Get(m_spellInventory, spell) > 0)
		{
			Add(m_spellInventory, spell, -1);
		}
		Add(m_spellsSpent, spell, 1);
		m_spellsUsed.Add(spell);
	}

	/// <summary>
	/// A cast in a battle that does not save (friendly): only marked as used.
	/// </summary>
	public void MarkSpellUsed(TagEnum spell)
	{
		m_spellsUsed.Add(spell);
	}

	/// <summary>
	/// The troops spent in the battle just fought become the army to retrain.
	/// </summary>
	public void SetRetrainArmy(Dictionary<TagEnum, int> currentTroops, Dictionary<TagEnum, int> spentTroops)
	{
		m_retrainArmy = new Dictionary<TagEnum, int>(spentTroops);
	}

	/// <summary>
	/// The army to retrain, handed over once: the list is empty after.
	/// </summary>
	public Dictionary<TagEnum, int> TakeRetrainArmy()
	{
		Dictionary<TagEnum, int> army = m_retrainArmy;
		m_retrainArmy = new Dictionary<TagEnum, int>();
		return army;
	}

	public void SetRetrainSpells()
	{
		m_retrainSpells = new Dictionary<TagEnum, int>(m_spellsSpent);
		m_spellsSpent.Clear();
		m_spellsUsed.Clear();
	}

	/// <summary>
	/// Drops empty entries and troops the player can no longer train.
	/// </summary>
	public void ValidateRetrainArmy()
	{
		foreach (TagEnum troop in new List<TagEnum>(m_retrainArmy.Keys))
		{
			if (m_retrainArmy[troop] <= 0 || GetTroopLevel(troop) < 1)
			{
				m_retrainArmy.Remove(troop);
			}
		}
	}

	public void ValidateRetrainSpells()
	{
		foreach (TagEnum spell in new List<TagEnum>(m_retrainSpells.Keys))
		{
			if (m_retrainSpells[spell] <= 0 || SpellConfig.Get(spell) == null)
			{
				m_retrainSpells.Remove(spell);
			}
		}
	}

	public void AddRetrainVideoViews(int views)
	{
		m_retrainVideoViews += views;
	}

	/// <summary>
	/// Takes the resources recorded as lost in battles fought while away off the stats, once.
	/// </summary>
	public void ProcessBattleConsumptionHistory()
	{
		foreach (KeyValuePair<TagEnum, int> consumed in m_battleConsumption)
		{
			AddPersistent(consumed.Key, -Math.Min(consumed.Value, Get(m_stats, consumed.Key)));
		}
		m_battleConsumption.Clear();
	}

	/// <summary>
	/// Adds the world war loot waiting for the command post to the stats, once.
	/// </summary>
	public void TryLoadCommandPostLoot()
	{
		foreach (KeyValuePair<TagEnum, int> loot in m_commandPostLoot)
		{
			SimAdd(loot.Key, loot.Value);
		}
		m_commandPostLoot.Clear();
	}

	public int GetNewUniqueId()
	{
		return ++m_lastUniqueId;
	}

	#endregion

	#region Alliance and league

	public int GetClanId2()
	{
		return Alliance == null ? -1 : Alliance.id;
	}

	public string GetAllianceName()
	{
		return Alliance == null ? string.Empty : Alliance.name;
	}

	public string GetAllianceCrestIcon()
	{
		return Alliance == null ? string.Empty : Alliance.crestIcon;
	}

	public int GetAllianceLevel()
	{
		return m_allianceLevel;
	}

	/// <summary>
	/// The level the alliance perks apply at is cleared; the stored alliance level stays.
	/// </summary>
	public void ClearAllianceLevel()
	{
		if (Alliance != null)
		{
			Alliance.level = 0;
		}
	}

	/// <summary>
	/// Adds the perks of every alliance level up to the alliance's current level.
	/// </summary>
	public void SyncAlliancePerks()
	{
		if (Alliance == null)
		{
			return;
		}
		foreach (KeyValuePair<int, List<DeltaConfig>> perks in Main.gameConfig.alliancePerks)
		{
			if (perks.Key <= Alliance.level)
			{
				foreach (DeltaConfig perk in perks.Value)
				{
					AddNonPersistent(perk.tag, perk.GetAmount());
				}
			}
		}
	}

	public void StartChatUpdates()
	{
		cm.StartUpdates(GetClanId2());
	}

	public League GetLeague()
	{
		return m_league;
	}

	public void SetLeague(int leagueId, int division, int season)
	{
		m_league = new League { id = leagueId, division = division, season = season };
	}

	#endregion

	#region Timers

	public void UpdateTimeWarpTime(double time)
	{
		m_timeWarp += time;
	}

	public void ResetWarpTime()
	{
		m_timeWarp = 0;
	}

	public double GetTimeWarpTime()
	{
		return m_timeWarp;
	}

	/// <summary>
	/// Remembers when the player's treaty (shield) ends, from the status model.
	/// </summary>
	public void SaveTreatyTimes()
	{
		Player player = Main.GetInstance().player;
		if (player != null && player.GetPlayerStatusModel() != null)
		{
			m_treatyEndTime = player.GetPlayerStatusModel().shieldEndTime;
		}
	}

	public bool CanShareReplay()
	{
		return ReplayShareCooldownRemaining() <= 0;
	}

	public double ReplayShareCooldownRemaining()
	{
		return Math.Max(0, m_replayShareTime + REPLAY_SHARE_COOLDOWN - Main.getUnwarpedTime());
	}

	public void SetReplayShareTime()
	{
		m_replayShareTime = Main.getUnwarpedTime();
	}

	public bool IsStarBonusOnCooldown()
	{
		return Main.getUnwarpedTime() < m_starBonusCooldownEnd;
	}

	/// <summary>
	/// Reaching the star target earns the bonus: progress starts over and the cooldown begins.
	/// </summary>
	public void AddStarBonusProgress(int stars)
	{
		m_starBonusProgress += stars;
		if (m_starBonusProgress >= STAR_BONUS_TARGET)
		{
			m_starBonusProgress = 0;
			m_starBonusCooldownEnd = Main.getUnwarpedTime() + STAR_BONUS_COOLDOWN;
		}
	}

	/// <summary>
	/// The daily video counts start over at the next UTC midnight.
	/// </summary>
	public double GetDailyVideoResetTime()
	{
		return m_dailyVideoResetTime;
	}

	private void RollDailyVideos()
	{
		double now = Main.getUnwarpedTime();
		if (now >= m_dailyVideoResetTime)
		{
			m_dailyVideosWatched = 0;
			m_dailyVideosCompleted = 0;
			m_dailyVideoResetTime = (Math.Floor(now / 86400.0) + 1) * 86400.0;
		}
	}

	public int GetDailyVideosWatched()
	{
		RollDailyVideos();
		return m_dailyVideosWatched;
	}

	public int GetDailyVideosCompleted()
	{
		RollDailyVideos();
		return m_dailyVideosCompleted;
	}

	public void AddDailyVideosCompleted(int count)
	{
		RollDailyVideos();
		m_dailyVideosCompleted += count;
	}

	#endregion

	#region Conditional sales

	public void UpdateConditional(ConditionalID conditional, int amount, string extraData)
	{
		foreach (ConditionalInfo info in m_conditionals.Values)
		{
			if (info.ContainsCondition(conditional, extraData))
			{
				info.Update(conditional, amount, extraData);
			}
		}
	}

	public void UpdateFulfillSessionAmount()
	{
		foreach (ConditionalInfo info in m_conditionals.Values)
		{
			info.UpdateFulfillSessionAmount();
		}
	}

	/// <summary>
	/// Starts tracking every configured conditional sale, and opens each whose conditions are met
	/// as a sale; an opened one is no longer tracked.
	/// </summary>
	public void CheckConditionalSaleStatus()
	{
		foreach (PromoConfig sale in Main.gameConfig.conditionalSaleConfigs.Values)
		{
			ConditionalInfo info;
			if (!m_conditionals.TryGetValue(sale.id, out info))
			{
				info = new ConditionalInfo();
				m_conditionals[sale.id] = info;
			}
			info.SetFromServer(sale.conditions);
			if (info.HasMetConditionals())
			{
				Main.gameConfig.saleConfigs[sale.id] = sale;
				m_conditionals.Remove(sale.id);
			}
		}
	}

	#endregion

	#region Save data

	public Dictionary<string, object> GetMuseumData()
	{
		return sm.GetMuseumData();
	}

	public Dictionary<string, object> GetMasteryData()
	{
		return sm.GetMasteryData();
	}

	public Dictionary<string, object> GetReplaySaveData()
	{
		return GetSaveData(true, true);
	}

	/// <summary>
	/// With savePlayerId the id and name go in; with includeNonPersistent the bonuses in effect
	/// too (a battle snapshot).
	/// </summary>
	public Dictionary<string, object> GetSaveData(bool savePlayerId, bool includeNonPersistent)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (savePlayerId)
		{
			data["id"] = id.id;
			data["name"] = id.name;
		}
		data["stats"] = StatManager.WriteStats(m_stats);
		data["lifetimeStats"] = StatManager.WriteStats(m_lifetimeStats);
		data["cloudChunk"] = StatManager.WriteStats(m_cloudChunk);
		if (includeNonPersistent)
		{
			data["nonPersistent"] = StatManager.WriteStats(m_nonPersistent);
		}
		data["attribs"] = new Dictionary<string, object>(ToObjects(attribs.attribs));
		data["nation"] = Tag.GetStringFromTag(m_nation);
		data["troopLevels"] = StatManager.WriteStats(m_troopLevels);
		data["spells"] = StatManager.WriteStats(m_spellInventory);
		data["retrainArmy"] = StatManager.WriteStats(m_retrainArmy);
		data["retrainSpells"] = StatManager.WriteStats(m_retrainSpells);
		data["battleConsumption"] = StatManager.WriteStats(m_battleConsumption);
		data["commandPostLoot"] = StatManager.WriteStats(m_commandPostLoot);
		data["conditionals"] = ConditionalInfo.GetSaveObject(m_conditionals);
		data["museum"] = sm.GetMuseumData();
		data["mastery"] = sm.GetMasteryData();
		data["defensiveCoalitions"] = StatManager.WriteStats(sm.GetActiveCoalitionsAndLevels());
		data["league"] = new Dictionary<string, object> { ["id"] = m_league.id, ["division"] = m_league.division, ["season"] = m_league.season };
		if (Alliance != null)
		{
			data["alliance"] = new Dictionary<string, object> { ["id"] = Alliance.id, ["name"] = Alliance.name, ["crest"] = Alliance.crestIcon };
		}
		data["allianceLevel"] = m_allianceLevel;
		data["lastUniqueId"] = m_lastUniqueId;
		data["lastRewardedLevel"] = m_lastRewardedLevel;
		data["retrainVideoViews"] = m_retrainVideoViews;
		data["dailyVideosWatched"] = m_dailyVideosWatched;
		data["dailyVideosCompleted"] = m_dailyVideosCompleted;
		data["dailyVideoResetTime"] = m_dailyVideoResetTime;
		data["starBonusProgress"] = m_starBonusProgress;
		data["starBonusCooldownEnd"] = m_starBonusCooldownEnd;
		data["replayShareTime"] = m_replayShareTime;
		data["startTime"] = m_startTime;
		data["timeWarp"] = m_timeWarp;
		data["treatyEndTime"] = m_treatyEndTime;
		return data;
	}

	private static Dictionary<string, object> ToObjects(Dictionary<string, string> values)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (KeyValuePair<string, string> value in values)
		{
			result[value.Key] = value.Value;
		}
		return result;
	}

	/// <summary>
	/// Reads what GetSaveData wrote. An id already assigned is kept, and museum and mastery data
	/// loaded from the login data stay when the save has none.
	/// </summary>
	public void LoadData(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		if (data.ContainsKey("id") && id.id == -1)
		{
			id = new PlayerID();
			id.id = Convert.ToInt32(data["id"]);
			id.name = data.ContainsKey("name") ? data["name"] as string ?? string.Empty : string.Empty;
		}
		m_stats = StatManager.ReadStats(data, "stats");
		m_lifetimeStats = StatManager.ReadStats(data, "lifetimeStats");
		m_nonPersistent = StatManager.ReadStats(data, "nonPersistent");
		m_troopLevels = StatManager.ReadStats(data, "troopLevels");
		m_spellInventory = StatManager.ReadStats(data, "spells");
		m_retrainArmy = StatManager.ReadStats(data, "retrainArmy");
		m_retrainSpells = StatManager.ReadStats(data, "retrainSpells");
		m_battleConsumption = StatManager.ReadStats(data, "battleConsumption");
		m_commandPostLoot = StatManager.ReadStats(data, "commandPostLoot");
		cm.defensiveCoalitions = StatManager.ReadStats(data, "defensiveCoalitions");
		Dictionary<string, object> saved = data.ContainsKey("attribs") ? data["attribs"] as Dictionary<string, object> : null;
		if (saved != null)
		{
			attribs = new Attributes();
			foreach (KeyValuePair<string, object> attrib in saved)
			{
				attribs.attribs[attrib.Key] = Convert.ToString(attrib.Value);
			}
		}
		if (data.ContainsKey("nation"))
		{
			m_nation = Tag.GetTagFromString((string)data["nation"]);
		}
		m_conditionals.Clear();
		if (data.ContainsKey("conditionals") && data["conditionals"] is IEnumerable)
		{
			List<object> conditionals = new List<object>();
			foreach (object entry in (IEnumerable)data["conditionals"])
			{
				conditionals.Add(entry);
			}
			ConditionalInfo.LoadObject(m_conditionals, conditionals.ToArray());
		}
		sm.LoadMuseumData(data.ContainsKey("museum") ? data["museum"] as Dictionary<string, object> : null);
		if (data.ContainsKey("mastery"))
		{
			sm.LoadMasteryData(data["mastery"] as Dictionary<string, object>);
		}
		saved = data.ContainsKey("league") ? data["league"] as Dictionary<string, object> : null;
		if (saved != null)
		{
			SetLeague(Convert.ToInt32(saved["id"]), Convert.ToInt32(saved["division"]), Convert.ToInt32(saved["season"]));
		}
		saved = data.ContainsKey("alliance") ? data["alliance"] as Dictionary<string, object> : null;
		if (saved != null)
		{
			Alliance = new Clan2 { id = Convert.ToInt32(saved["id"]), name = Convert.ToString(saved["name"]), crestIcon = Convert.ToString(saved["crest"]) };
		}
		m_allianceLevel = ReadInt(data, "allianceLevel", m_allianceLevel);
		if (Alliance != null)
		{
			Alliance.level = m_allianceLevel;
		}
		m_lastUniqueId = ReadInt(data, "lastUniqueId", m_lastUniqueId);
		m_lastRewardedLevel = ReadInt(data, "lastRewardedLevel", m_lastRewardedLevel);
		m_retrainVideoViews = ReadInt(data, "retrainVideoViews", 0);
		m_dailyVideosWatched = ReadInt(data, "dailyVideosWatched", 0);
		m_dailyVideosCompleted = ReadInt(data, "dailyVideosCompleted", 0);
		m_dailyVideoResetTime = ReadDouble(data, "dailyVideoResetTime");
		m_starBonusProgress = ReadInt(data, "starBonusProgress", 0);
		m_starBonusCooldownEnd = ReadDouble(data, "starBonusCooldownEnd");
		m_replayShareTime = ReadDouble(data, "replayShareTime");
		m_startTime = ReadDouble(data, "startTime");
		m_timeWarp = ReadDouble(data, "timeWarp");
		m_treatyEndTime = ReadDouble(data, "treatyEndTime");
		m_loaded = true;
	}

	private static int ReadInt(Dictionary<string, object> data, string key, int defaultValue)
	{
		return data.ContainsKey(key) ? Convert.ToInt32(data[key]) : defaultValue;
	}

	private static double ReadDouble(Dictionary<string, object> data, string key)
	{
		return data.ContainsKey(key) ? Convert.ToDouble(data[key]) : 0;
	}

	#endregion
}
