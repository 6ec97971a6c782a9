/*
 * Holds one part of the shared static helper class: enums for button colors, expansion sides and
 * troop placement outcomes, a field-only line-walk state holder, static caches for sprites, debug
 * draws, random counting and stopwatch timing, and helpers that filter, count and prune the
 * treasure-pass event configs kept in the global game config.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO.Compression;

public static partial class Util
{
	public enum ButtonColor
	{
		Green,
		Blue,
		Red,
		Aqua,
		Grey
	}
	public enum ExpansionSide
	{
		Up,
		Left,
		Down,
		Right
	}
	public enum TroopDropResult
	{
		CanPlace,
		NoTroopZone,
		InvalidLocation
	}

	public static float TK2D_MAX_FOOTPRINT_X = 3f;

	public class LineWalkInfo
	{
		public float curX;

		public float curY;

		public float x0;

		public float x1;

		public float y0;

		public float y1;

		public float dx;

		public float dy;

		public float curError;

		public float sx;

		public float sy;

		public LineWalkInfo()
		{
		}
	}

	private enum TargetType
	{
		Preferred,
		HighValued,
		Closest
	}

	private static SortedDictionary<float, List<tkUISprite>> m_sortedSprites = new SortedDictionary<float, List<tkUISprite>>();

	private static bool m_onUnhandledExceptionCalled = false;

	private static List<int> m_debugHashes = new List<int>();

	private static bool m_fixingRoadLevels = false;

	public static float PARTIAL_GRID_OFFSET = 0.4f;

	private static Dictionary<object, List<GameObject>> m_debugDraws = new Dictionary<object, List<GameObject>>();

	public static Dictionary<int, int> randomCounter = new Dictionary<int, int>();

	public static int randomCounterTargetFrame = -1;

	private static Dictionary<string, double> m_stopwatchStartTimes = new Dictionary<string, double>();

	private static Dictionary<string, double> m_stopwatchEndTimes = new Dictionary<string, double>();

	private static Dictionary<string, List<double>> m_stopwatchDeltaStartTimes = new Dictionary<string, List<double>>();

	private static Dictionary<string, List<double>> m_stopwatchDeltaEndTimes = new Dictionary<string, List<double>>();

	private static Dictionary<string, float> m_startTimes = new Dictionary<string, float>();

	/// <summary>
	/// Builds a new list rather than returning the dictionary's values, so callers can sort or
	/// change it without touching the config.
	/// </summary>
	public static List<TreasurePassEventConfig> GetPrioritizedListOfTreasurePassConfig()
	{
		List<TreasurePassEventConfig> result = new List<TreasurePassEventConfig>();
		foreach (KeyValuePair<string, TreasurePassEventConfig> treasurePassEventConfig in Main.gameConfig.treasurePassEventConfigs)
		{
			// Keys for which the save manager reports a daily login bonus are left out; every
			// other config is kept.
			if (!Main.GetInstance().pm.sm.HasDailyLoginBonus(treasurePassEventConfig.Key))
			{
				result.Add(treasurePassEventConfig.Value);
			}
		}
		// Sorts in ascending order, so the lowest priority number comes first; configs with equal
		// priority keep no guaranteed order, because List.Sort is not stable.
		result.Sort((TreasurePassEventConfig lhs, TreasurePassEventConfig rhs) =>
		{
			return lhs.priority.CompareTo(rhs.priority);
		});
		return result;
	}

	public static int GetNumUnpurchasedTreasurePasses()
	{
		// Guards against a missing config dictionary, which the prioritized-list helper above does
		// not do.
		if(Main.gameConfig.treasurePassEventConfigs == null)
		{
			return 0;
		}
		Dictionary<string, TreasurePassEventConfig> treasurePassEventConfigs = Main.gameConfig.treasurePassEventConfigs;
		// Starts from the total and subtracts each key the save manager reports as having the
		// bonus, so 5 configs with 2 such keys give 3.
		int count = treasurePassEventConfigs.Count;
		foreach (KeyValuePair<string, TreasurePassEventConfig> item in treasurePassEventConfigs)
		{
			if (Main.GetInstance().pm.sm.HasDailyLoginBonus(item.Key))
			{
				count--;
			}
		}
		return count;
	}

	public static bool RemoveTreasurePassHashes(string[] hashes)
	{
		bool result = false;
		List<string> hashList = new List<string>(hashes);
		List<string> matchedKeys = new List<string>();
		// Every config whose dataHash appears in the array matches, so two configs sharing one
		// hash are both removed, and its hash is also dropped from the global hash list.
		foreach (KeyValuePair<string, TreasurePassEventConfig> treasurePassEventConfig in Main.gameConfig.treasurePassEventConfigs)
		{
			if (hashList.Contains(treasurePassEventConfig.Value.dataHash))
			{
				matchedKeys.Add(treasurePassEventConfig.Key);
				GlobalVars.TreasurePassHashes.Remove(treasurePassEventConfig.Value.dataHash);
				result = true;
			}
		}
		// Keys are removed in a second pass because removing from a Dictionary while enumerating
		// it throws InvalidOperationException.
		foreach (string item in matchedKeys)
		{
			Main.gameConfig.treasurePassEventConfigs.Remove(item);
		}
		return result;
	}
}
