/*
 * Groups the conditions one entry depends on and decides when they are all met. SetFromServer
 * builds or merges the ConditionalData list and the window settings, Update feeds events into
 * matching targets, and HasMetConditionals checks them. Progress is cleared either after a time
 * window measured from a millisecond stamp or after a number of counted sessions. GetSaveObject
 * and LoadObject convert a keyed set of instances to plain dictionaries and back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConditionalInfo
{
	private const int FAKE_RANDOM = 123456789;
	private const uint DELTA_XOR1 = 2685356099u;
	private const uint DELTA_XOR2 = 3685984440u;
	/// <summary>
	/// Every Create and Get call in these two classes passes this one instance by ref.
	/// </summary>
	public static FuzzingCoefficients conditionalCoefficients = new FuzzingCoefficients {random = FAKE_RANDOM, xor1 = DELTA_XOR1, xor2 = DELTA_XOR2};

	private List<ConditionalData> targets;
	/// <summary>
	/// Holds unwarped time multiplied by 1000; GetLastTime divides by 1000 to return the original
	/// scale.
	/// </summary>
	private FuzzedLong fuzzedLastTime;

	public ConditionalInfo()
	{
		this.targets = new List<ConditionalData>();
		this.fuzzedLastTime = FuzzedLong.Create(ref ConditionalInfo.conditionalCoefficients, (long) (Main.getUnwarpedTime() * 1000.0));
	}

	/// <summary>
	/// Window length in the units of Main.getUnwarpedTime, used when no session total is set.
	/// </summary>
	public int fulfillDuration { get; private set; }

	/// <summary>
	/// A value above zero switches Update to session tracking, clearing progress after this many
	/// counted sessions.
	/// </summary>
	public int fulfillSessionTotalAmount { get; private set; }

	public int currentFullfillSessionAmount { get; private set; }

	/// <summary>
	/// Returns the live list, so changes by callers change this instance's targets.
	/// </summary>
	public List<ConditionalData> GetTargets()
	{
		return this.targets;
	}

	public void SetFromServer(Dictionary<string, object> data)
	{
		object obj;
		bool trackBySession = false;

		// Read first because it decides where conditionDuration goes; bool.Parse throws on text
		// other than true or false.
		if (data.TryGetValue("trackBySession", out obj))
		{
			trackBySession = bool.Parse(obj.ToString());
		}
		if (data.TryGetValue("conditionDuration", out obj))
		{
			if (trackBySession)
			{
				fulfillSessionTotalAmount = int.Parse(obj.ToString());
			}
			else
			{
				fulfillDuration = int.Parse(obj.ToString());
			}
		}

		if (data.TryGetValue("conditions", out obj))
		{
			// The as-cast succeeds only for an actual Dictionary<string, object>[]; any other
			// collection leaves the targets unchanged.
			Dictionary<string, object>[] conditions = obj as Dictionary<string, object>[];
			if (conditions != null)
			{
				foreach (Dictionary<string, object> condition in conditions)
				{
					ConditionalID conditionalID = ConditionalID.None;
					string extraData = string.Empty;
					if (condition.TryGetValue("conditionID", out obj))
					{
						conditionalID = (ConditionalID) Convert.ToInt32(obj);
					}
					if (condition.TryGetValue("extraData", out obj))
					{
						// For last-time-since conditions in session mode the value is scaled by
						// 3600 into fulfillDuration, e.g. "2" gives 7200, and the target keeps
						// empty extra data.
						if (trackBySession && SaleCondition.IsLastTimeSince(conditionalID))
						{
							fulfillDuration = int.Parse(obj.ToString()) * 60 * 60;
						}
						else
						{
							extraData = obj as string;
						}
					}
					if (conditionalID != ConditionalID.None)
					{
						bool alreadyTracked = false;
						for (int j = 0; j < targets.Count; j++)
						{
							// An existing target with empty extra data matches any incoming extra
							// data, so it absorbs later entries for that ID; only its target count
							// is refreshed and progress carries over.
							if (conditionalID == targets[j].target && (string.IsNullOrEmpty(targets[j].extraData) || targets[j].extraData == extraData))
							{
								targets[j].SetTotalFrequencyFromServer(condition);

								// An expiration condition whose sale is running gets a count of
								// one, which SaleExpired later needs in HasMetConditionals.
								if (targets[j].currentFrequency < 1 && SaleCondition.IsExpiration(targets[j].target) && PromoConfig.HasSale(targets[j].extraData))
								{
									targets[j].UpdateCurrentFrequency(1);
								}
								alreadyTracked = true;
								break;
							}
						}
						if (!alreadyTracked)
						{
							ConditionalData t = new ConditionalData {target = conditionalID, extraData = extraData};
							t.SetTotalFrequencyFromServer(condition);
							// Captured once here; HasMetConditionals compares it with extraData
							// for PackageExpired.
							t.currentPackageId = PromoConfig.GetCurrentPackageIdByTargetId(extraData);

							if (SaleCondition.IsExpiration(t.target) && PromoConfig.HasSale(t.extraData))
							{
								t.UpdateCurrentFrequency(1);
							}
							targets.Add(t);
						}
					}
				}
			}
		}
	}

	public void UpdateFulfillSessionAmount()
	{
		// Adds at most one per call, and only if some target has progress above zero.
		foreach (ConditionalData data in targets)
		{
			if (data.currentFrequency > 0)
			{
				currentFullfillSessionAmount++;
				break;
			}
		}
	}

	public bool ContainsCondition(ConditionalID conditional, string extraData)
	{
		bool reqExtraData = SaleCondition.ReqExtraData(conditional);
		foreach (ConditionalData data in targets)
		{
			// When the ID requires extra data, only a target with the same non-empty extra data
			// matches; otherwise any target with the ID does.
			bool extraDataPassed = !string.IsNullOrEmpty(extraData) && data.extraData == extraData;
			if (data.target == conditional)
			{
				if (!reqExtraData || extraDataPassed)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void Update(ConditionalID id, int amount, string extraData)
	{
		// Example: with no session total, fulfillDuration 60 and a stamp of 100, a call at 161
		// finds the window expired, restarts it at 161 and clears every target.
		bool isTrackBySession = fulfillSessionTotalAmount > 0;
		// With a session total of 3, the call that sees three counted sessions clears the count
		// and all targets first.
		bool sessionsComplete = isTrackBySession && currentFullfillSessionAmount >= fulfillSessionTotalAmount;
		bool timeWindowExpired = !isTrackBySession && GetLastTime() + fulfillDuration < Main.getUnwarpedTime();

		if (timeWindowExpired)
		{
			DBG.Log("Should reset time for condition: " + id);
			this.fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long) (Main.getUnwarpedTime() * 1000.0));
		}
		else if (sessionsComplete)
		{
			currentFullfillSessionAmount = 0;
		}

		for (int j = 0; j < targets.Count; j++)
		{
			ConditionalData t = targets[j];

			// Clearing happens before the match check, so the matching target's amount counts
			// toward the fresh window.
			if (timeWindowExpired || sessionsComplete)
			{
				t.ResetCurrentFrequency();
			}
			if (t.target == id && (!SaleCondition.ReqExtraData(id) || (!string.IsNullOrEmpty(extraData) && t.extraData == extraData)))
			{
				bool isLastTimeSince = SaleCondition.IsLastTimeSince(t.target);
				bool isReqReset = SaleCondition.IsReqReset(t.target);

				// These targets gain amount only in session mode once fulfillDuration has passed
				// since the stamp, and every matching call renews the stamp.
				if (isLastTimeSince)
				{
					if (fulfillSessionTotalAmount > 0 && GetLastTime() + fulfillDuration < Main.getUnwarpedTime())
					{
						t.UpdateCurrentFrequency(amount);
					}

					this.fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long) (Main.getUnwarpedTime() * 1000.0));
				}
				else if (isReqReset)
				{
					t.ResetCurrentFrequency();
					t.UpdateCurrentFrequency(amount);
				}
				else
				{
					// In time mode the window starts at the first progress on an empty target.
					if (!isTrackBySession && t.currentFrequency == 0)
					{
						this.fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long) (Main.getUnwarpedTime() * 1000.0));
					}
					
					t.UpdateCurrentFrequency(amount);
				}
			}
		}
	}

	/// <summary>
	/// Gives each SaleExpired target with an active sale and no progress a count of one, as
	/// SetFromServer does.
	/// </summary>
	public void InitSaleExpired()
	{
		foreach (ConditionalData data in targets)
		{
			if (data.target == ConditionalID.SaleExpired && data.currentFrequency < 1 && PromoConfig.HasSale(data.extraData))
			{
				data.UpdateCurrentFrequency(1);
			}
		}
	}

	public bool HasMetConditionals()
	{
		// Every target must pass; an empty list returns true.
		bool allMet = true;
		foreach (ConditionalData data in targets)
		{
			bool isSaleCondition = SaleCondition.IsExpiration(data.target);
			if (isSaleCondition)
			{
				bool hasSale = PromoConfig.HasSale(data.extraData);
				bool hasPackage = PromoConfig.HasPackage(data.extraData);
				bool isSaleExpired = data.target == ConditionalID.SaleExpired;
				bool isPackageExpired = data.target == ConditionalID.PackageExpired;
				bool isCurrentPackage = data.currentPackageId == data.extraData;
				// SaleExpired passes once its counted sale is gone; PackageExpired passes when the
				// captured package is this target's and no longer exists. Any other expiration ID
				// makes the result false.
				allMet = (allMet && ((isSaleExpired && !hasSale && data.currentFrequency > 0) || (isPackageExpired && isCurrentPackage && !hasPackage)));
			}
			else if (SaleCondition.IsMinThreshold(data.target))
			{
				// Passes while progress stays at or below the target, e.g. target 3 passes with 2
				// and fails with 4; extra data is required.
				allMet = allMet && !string.IsNullOrEmpty(data.extraData) && data.currentFrequency <= data.targetFrequency;
			}
			else if (SaleCondition.IsEqualCondition(data.target))
			{
				allMet = allMet && !string.IsNullOrEmpty(data.extraData) && data.currentFrequency == data.targetFrequency;
			}
			else
			{
				// Passes once progress reaches the target; a target of 0 passes with no progress.
				allMet = allMet && data.currentFrequency >= data.targetFrequency;
			}
		}
		return allMet;
	}

	public double GetLastTime()
	{
		return fuzzedLastTime.Get(ref conditionalCoefficients) / 1000.0;
	}

	/// <summary>
	/// Writes uniqueId, lastTime and currentSessions only when above zero, and the conditions;
	/// fulfillDuration and fulfillSessionTotalAmount are not written.
	/// </summary>
	public static object GetSaveObject(Dictionary<string, ConditionalInfo> dataList)
	{
		using (new ScopeProfiler("ConditionalData.GetSaveObject()", ProfileCategory.Serialization))
		{
			List<Dictionary<string, object>> savedInfos = new List<Dictionary<string, object>>();
			foreach (KeyValuePair<string, ConditionalInfo> keyValuePair in dataList)
			{
				Dictionary<string, object> infoData = new Dictionary<string, object>();
				infoData["uniqueId"] = keyValuePair.Key;

				double lastTime = keyValuePair.Value.GetLastTime();
				if (lastTime > 0.0)
				{
					// Seconds are written as text in the invariant culture, and LoadObject parses
					// them back with double.Parse in the same culture.
					infoData["lastTime"] = lastTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				int amount = keyValuePair.Value.currentFullfillSessionAmount;
				if (amount > 0)
				{
					infoData["currentSessions"] = amount;
				}
				List<Dictionary<string, object>> conditions = new List<Dictionary<string, object>>();

				foreach (ConditionalData cd in keyValuePair.Value.targets)
				{
					Dictionary<string, object> conditionData = new Dictionary<string, object>();
					conditionData["target"] = ((int) cd.target).ToString();
					if (!string.IsNullOrEmpty(cd.extraData))
					{
						conditionData["extraData"] = cd.extraData;
					}
					int currFrequency = cd.currentFrequency;
					if (currFrequency > 0)
					{
						conditionData["amount"] = currFrequency.ToString();
					}
					if (!string.IsNullOrEmpty(cd.currentPackageId))
					{
						conditionData["currentPackageId"] = cd.currentPackageId;
					}
					conditions.Add(conditionData);
				}
				infoData["conditions"] = conditions;
				savedInfos.Add(infoData);
			}
			return savedInfos;
		}
	}

	public static void LoadObject(Dictionary<string, ConditionalInfo> data, object[] objList)
	{
		using (new ScopeProfiler("ConditionalInfo.LoadObject()", ProfileCategory.Serialization))
		{
			// Non-dictionary entries are skipped, and a later entry with the same uniqueId
			// replaces an earlier one.
			foreach (object o in objList)
			{
				if (o is Dictionary<string, object>)
				{
					Dictionary<string, object> infoData = (Dictionary<string, object>) o;
					string key = infoData["uniqueId"] as string;
					// A missing lastTime starts the window at load time.
					double lastTime = Main.getUnwarpedTime();
					if (infoData.ContainsKey("lastTime"))
					{
						lastTime = double.Parse(infoData["lastTime"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					int currentSessions = 0;
					if (infoData.ContainsKey("currentSessions"))
					{
						currentSessions = int.Parse(infoData["currentSessions"].ToString());
					}
					object[] conditions = infoData["conditions"] as object[];
					ConditionalInfo conditionalInfo = new ConditionalInfo();
					conditionalInfo.fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(lastTime * 1000.0));
					conditionalInfo.currentFullfillSessionAmount = currentSessions;
					foreach (object obj in conditions)
					{
						Dictionary<string, object> conditionData = obj as Dictionary<string, object>;
						ConditionalData conditionalData = new ConditionalData();
						conditionalData.target = (ConditionalID)int.Parse(conditionData["target"].ToString());
						if (conditionData.ContainsKey("extraData"))
						{
							conditionalData.extraData = conditionData["extraData"].ToString();
						}
						if (conditionData.ContainsKey("amount"))
						{
							// Sets progress to the saved amount; targets without one stay at zero
							// from the constructor.
							conditionalData.ResetCurrentFrequency();
							conditionalData.UpdateCurrentFrequency(int.Parse(conditionData["amount"].ToString()));
						}
						if (conditionData.ContainsKey("currentPackageId"))
						{
							conditionalData.currentPackageId = conditionData["currentPackageId"].ToString();
						}
						conditionalInfo.targets.Add(conditionalData);
					}
					data[key] = conditionalInfo;
				}
			}
		}
	}
}
