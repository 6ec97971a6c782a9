/*
 * Holds one owned artifact and turns it into, and back from, a dictionary of saved values.
 * FromData reads the keys that GetSaveData writes, and each modifier goes through ArtifactModifier
 * in the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One artifact the player owns, as the museum data describes it.
/// </summary>
public class Artifact
{
	public int id;
	public string displayName;
	public ArtifactCategory category;
	public MuseumWing wing;
	public ArtifactQuality quality;
	public int level;
	public List<ArtifactModifier> modifiers = new List<ArtifactModifier>();
	/// <summary>
	/// Unix seconds when a running upgrade ends; 0 when none runs.
	/// </summary>
	public double upgradeEndTime;

	public bool IsUpgrading()
	{
		// The end time must be strictly later than now, so an upgrade ending exactly now no longer
		// counts.
		return upgradeEndTime > Main.getUnwarpedTime();
	}

	public Dictionary<string, object> GetSaveData()
	{
		List<object> mods = new List<object>();
		foreach (ArtifactModifier modifier in modifiers)
		{
			mods.Add(modifier.GetSaveData());
		}
		// Wing is stored by its enum name and quality by its number; FromData parses the name with
		// case ignored.
		return new Dictionary<string, object>
		{
			["id"] = id,
			["name"] = displayName,
			["category"] = category.id,
			["wing"] = wing.ToString(),
			["quality"] = (int)quality,
			["level"] = level,
			["upgradeEnd"] = upgradeEndTime,
			["modifiers"] = mods
		};
	}

	public static Artifact FromData(Dictionary<string, object> data)
	{
		Artifact artifact = new Artifact();
		artifact.id = Convert.ToInt32(data["id"]);
		artifact.displayName = data.ContainsKey("name") ? (string)data["name"] : string.Empty;
		artifact.category = new ArtifactCategory((string)data["category"]);
		artifact.wing = (MuseumWing)Enum.Parse(typeof(MuseumWing), (string)data["wing"], true);
		artifact.quality = (ArtifactQuality)Convert.ToInt32(data["quality"]);
		// Without level the artifact reads as level 1, and without upgradeEnd as not upgrading. A
		// missing id, category, wing or quality key throws.
		artifact.level = data.ContainsKey("level") ? Convert.ToInt32(data["level"]) : 1;
		artifact.upgradeEndTime = data.ContainsKey("upgradeEnd") ? Convert.ToDouble(data["upgradeEnd"]) : 0;
		if (data.ContainsKey("modifiers"))
		{
			foreach (object modifier in (IEnumerable)data["modifiers"])
			{
				artifact.modifiers.Add(ArtifactModifier.FromData((Dictionary<string, object>)modifier));
			}
		}
		return artifact;
	}
}
