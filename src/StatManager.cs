using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player model's stat manager (PlayerModel.sm): the museum (owned artifacts and the exhibits
/// of each wing and category), the university's mastery bonuses and coalitions, and the daily
/// login bonuses. The bonuses of what is on show are added to the owner as non-persistent stats.
/// </summary>
public class StatManager
{
	/// <summary>
	/// Exhibit slots per category in each wing.
	/// </summary>
	public const int EXHIBITS_PER_CATEGORY = 2;

	private PlayerModel m_pm;
	private List<Artifact> m_artifacts = new List<Artifact>();
	private Dictionary<string, Artifact[]> m_exhibits = new Dictionary<string, Artifact[]>();
	private List<int> m_upgradedArtifacts = new List<int>();
	private Dictionary<TagEnum, int> m_mastery = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_coalitions = new Dictionary<TagEnum, int>();
	private HashSet<string> m_dailyLoginBonuses = new HashSet<string>();
	private Dictionary<TagEnum, int> m_appliedMuseumBonuses = new Dictionary<TagEnum, int>();

	public StatManager(PlayerModel pm)
	{
		m_pm = pm;
	}

	public void Reset()
	{
		m_artifacts.Clear();
		m_exhibits.Clear();
		m_upgradedArtifacts.Clear();
		m_mastery.Clear();
		m_coalitions.Clear();
		m_dailyLoginBonuses.Clear();
		m_appliedMuseumBonuses.Clear();
	}

	#region Museum

	private static string ExhibitKey(MuseumWing wing, ArtifactCategory category)
	{
		return wing + "/" + category.id;
	}

	private Artifact[] GetExhibits(MuseumWing wing, ArtifactCategory category)
	{
		string key = ExhibitKey(wing, category);
		Artifact[] slots;
		if (!m_exhibits.TryGetValue(key, out slots))
		{
			slots = new Artifact[EXHIBITS_PER_CATEGORY];
			m_exhibits[key] = slots;
		}
		return slots;
	}

	private bool IsOnShow(Artifact artifact)
	{
		return Array.IndexOf(GetExhibits(artifact.wing, artifact.category), artifact) >= 0;
	}

	/// <summary>
	/// The exhibit slots of a category in a wing, in slot order, with null for an empty slot.
	/// ArtifactRegion has only ALL, so every region matches.
	/// </summary>
	public List<Artifact> GetActiveArtifacts(MuseumWing wing, ArtifactCategory category, ArtifactRegion region)
	{
		return new List<Artifact>(GetExhibits(wing, category));
	}

	/// <summary>
	/// A new list of the owned artifacts of that category and wing that are not on show.
	/// </summary>
	public List<Artifact> GetAssignableArtifacts(ArtifactCategory category, ArtifactRegion region, MuseumWing wing)
	{
		List<Artifact> result = new List<Artifact>();
		foreach (Artifact artifact in m_artifacts)
		{
			if (artifact.wing == wing && artifact.category.Equals(category) && !IsOnShow(artifact))
			{
				result.Add(artifact);
			}
		}
		return result;
	}

	/// <summary>
	/// Ids of the artifacts whose upgrade finished since the museum data was loaded.
	/// </summary>
	public List<int> GetUpgradedArtifacts()
	{
		return m_upgradedArtifacts;
	}

	/// <summary>
	/// Puts artifact on show in original's slot, or in the first empty slot of its category when
	/// original is null or not on show; it leaves any slot it held before. Fails when no slot is
	/// free. With save the player model is saved (the museum goes with it).
	/// </summary>
	public void AssignArtifact(Artifact artifact, Artifact original, Action<bool> onComplete, bool save)
	{
		bool success = false;
		if (artifact != null)
		{
			Artifact[] slots = GetExhibits(artifact.wing, artifact.category);
			int slot = original != null ? Array.IndexOf(slots, original) : -1;
			if (slot < 0)
			{
				slot = Array.IndexOf(slots, null);
			}
			if (slot >= 0)
			{
				int previous = Array.IndexOf(slots, artifact);
				if (previous >= 0)
				{
					slots[previous] = null;
				}
				slots[slot] = artifact;
				success = true;
			}
		}
		if (success && save)
		{
			Main.GetInstance().SavePlayerModel();
		}
		onComplete(success);
	}

	public void UnassignArtifact(Artifact artifact, Action<bool> onComplete)
	{
		bool success = false;
		if (artifact != null)
		{
			Artifact[] slots = GetExhibits(artifact.wing, artifact.category);
			int slot = Array.IndexOf(slots, artifact);
			if (slot >= 0)
			{
				slots[slot] = null;
				success = true;
				Main.GetInstance().SavePlayerModel();
			}
		}
		onComplete(success);
	}

	/// <summary>
	/// Reads {"artifacts": [...], "exhibits": [{wing, category, slot, artifactId}], "upgraded": [ids]};
	/// null data leaves the museum as it is.
	/// </summary>
	public void LoadMuseumData(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		m_artifacts.Clear();
		m_exhibits.Clear();
		m_upgradedArtifacts.Clear();
		Dictionary<int, Artifact> byId = new Dictionary<int, Artifact>();
		if (data.ContainsKey("artifacts"))
		{
			foreach (object entry in (IEnumerable)data["artifacts"])
			{
				Artifact artifact = Artifact.FromData((Dictionary<string, object>)entry);
				m_artifacts.Add(artifact);
				byId[artifact.id] = artifact;
			}
		}
		if (data.ContainsKey("exhibits"))
		{
			foreach (object entry in (IEnumerable)data["exhibits"])
			{
				Dictionary<string, object> exhibit = (Dictionary<string, object>)entry;
				Artifact artifact;
				int slot = Convert.ToInt32(exhibit["slot"]);
				if (byId.TryGetValue(Convert.ToInt32(exhibit["artifactId"]), out artifact) && slot >= 0 && slot < EXHIBITS_PER_CATEGORY)
				{
					GetExhibits(artifact.wing, artifact.category)[slot] = artifact;
				}
			}
		}
		if (data.ContainsKey("upgraded"))
		{
			foreach (object id in (IEnumerable)data["upgraded"])
			{
				m_upgradedArtifacts.Add(Convert.ToInt32(id));
			}
		}
	}

	public Dictionary<string, object> GetMuseumData()
	{
		List<object> artifacts = new List<object>();
		List<object> exhibits = new List<object>();
		foreach (Artifact artifact in m_artifacts)
		{
			artifacts.Add(artifact.GetSaveData());
		}
		foreach (Artifact[] slots in m_exhibits.Values)
		{
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] != null)
				{
					exhibits.Add(new Dictionary<string, object> { ["slot"] = i, ["artifactId"] = slots[i].id });
				}
			}
		}
		return new Dictionary<string, object>
		{
			["artifacts"] = artifacts,
			["exhibits"] = exhibits,
			["upgraded"] = new List<int>(m_upgradedArtifacts)
		};
	}

	/// <summary>
	/// Adds the modifiers of the artifacts on show in the wing that applies (war in a world war,
	/// peace otherwise) to the owner's non-persistent stats. Only the modifier slots the quality
	/// fills count, as the craft window shows them.
	/// </summary>
	public void LoadNonPersistentMuseumBonuses(bool worldWar)
	{
		MuseumWing wing = worldWar ? MuseumWing.WAR : MuseumWing.PEACE;
		foreach (Artifact[] slots in m_exhibits.Values)
		{
			foreach (Artifact artifact in slots)
			{
				if (artifact == null || artifact.wing != wing)
				{
					continue;
				}
				for (int i = 0; i < artifact.modifiers.Count && i < (int)artifact.quality; i++)
				{
					ArtifactModifierConfig config;
					if (Main.gameConfig.artifactModifierConfigs.TryGetValue(artifact.modifiers[i].modifierId, out config))
					{
						int amount = artifact.modifiers[i].GetAmount();
						m_pm.AddNonPersistent(config.stat, amount);
						int applied;
						m_appliedMuseumBonuses.TryGetValue(config.stat, out applied);
						m_appliedMuseumBonuses[config.stat] = applied + amount;
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes back the museum bonuses added before and adds them again for the wing that applies.
	/// </summary>
	public void ReloadMuseumNonPersistentBonuses(bool worldWar)
	{
		foreach (KeyValuePair<TagEnum, int> bonus in m_appliedMuseumBonuses)
		{
			m_pm.AddNonPersistent(bonus.Key, -bonus.Value);
		}
		m_appliedMuseumBonuses.Clear();
		LoadNonPersistentMuseumBonuses(worldWar);
	}

	/// <summary>
	/// The non-persistent stats were reset, so nothing added before is still applied.
	/// </summary>
	public void OnNonPersistentStatsReset()
	{
		m_appliedMuseumBonuses.Clear();
	}

	#endregion

	#region University

	/// <summary>
	/// Reads data["university"]: {"mastery": {STAT: amount}, "coalitions": {TYPE: level}}. With
	/// applyBonuses the mastery bonuses are added at once.
	/// </summary>
	public void LoadUniversityData(Dictionary<string, object> data, bool applyBonuses)
	{
		Dictionary<string, object> university = data == null ? null : data["university"] as Dictionary<string, object>;
		if (university == null)
		{
			return;
		}
		m_mastery = ReadStats(university, "mastery");
		m_coalitions = ReadStats(university, "coalitions");
		if (applyBonuses)
		{
			LoadNonPersistentMasteryBonuses();
		}
	}

	public void LoadNonPersistentMasteryBonuses()
	{
		foreach (KeyValuePair<TagEnum, int> bonus in m_mastery)
		{
			m_pm.AddNonPersistent(bonus.Key, bonus.Value);
		}
	}

	public Dictionary<string, object> GetMasteryData()
	{
		return new Dictionary<string, object>
		{
			["mastery"] = WriteStats(m_mastery),
			["coalitions"] = WriteStats(m_coalitions)
		};
	}

	public void LoadMasteryData(Dictionary<string, object> data)
	{
		m_mastery = ReadStats(data, "mastery");
		m_coalitions = ReadStats(data, "coalitions");
	}

	public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels()
	{
		return new Dictionary<TagEnum, int>(m_coalitions);
	}

	#endregion

	#region Daily login bonus

	/// <summary>
	/// Reads the keys of data["loginBonuses"], one per treasure pass the daily bonus is running for.
	/// </summary>
	public void LoadDailyMuseumData(Dictionary<string, object> data)
	{
		m_dailyLoginBonuses.Clear();
		Dictionary<string, object> bonuses = data == null ? null : (data.ContainsKey("loginBonuses") ? data["loginBonuses"] as Dictionary<string, object> : null);
		if (bonuses != null)
		{
			m_dailyLoginBonuses.UnionWith(bonuses.Keys);
		}
	}

	public bool HasDailyLoginBonus()
	{
		return m_dailyLoginBonuses.Count > 0;
	}

	public bool HasDailyLoginBonus(string key)
	{
		return m_dailyLoginBonuses.Contains(key);
	}

	#endregion

	public static Dictionary<TagEnum, int> ReadStats(Dictionary<string, object> data, string key)
	{
		Dictionary<TagEnum, int> stats = new Dictionary<TagEnum, int>();
		Dictionary<string, object> saved = data != null && data.ContainsKey(key) ? data[key] as Dictionary<string, object> : null;
		if (saved != null)
		{
			foreach (KeyValuePair<string, object> stat in saved)
			{
				stats[Tag.GetTagFromString(stat.Key)] = Convert.ToInt32(stat.Value);
			}
		}
		return stats;
	}

	public static Dictionary<string, object> WriteStats(Dictionary<TagEnum, int> stats)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (KeyValuePair<TagEnum, int> stat in stats)
		{
			data[Tag.GetStringFromTag(stat.Key)] = stat.Value;
		}
		return data;
	}
}
