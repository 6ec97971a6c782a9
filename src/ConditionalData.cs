/*
 * Tracks one condition's progress: an ID, optional extra data and package id, and a current and a
 * target count. Both counts are FuzzedInt values, created and read with the shared
 * ConditionalInfo.conditionalCoefficients.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConditionalData
{
	public ConditionalData()
	{
		target = ConditionalID.None;
		// Both counts start at zero, so a condition whose server entry has no frequency has a
		// target of 0.
		fuzzedCurrentFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
		fuzzedTargetFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
	}

	public int currentFrequency
	{
		get
		{
			return fuzzedCurrentFrequency.Get(ref ConditionalInfo.conditionalCoefficients);
		}
	}

	public int targetFrequency
	{
		get
		{
			return fuzzedTargetFrequency.Get(ref ConditionalInfo.conditionalCoefficients);
		}
	}

	public void SetTotalFrequencyFromServer(Dictionary<string, object> data)
	{
		object obj;
		if (data.TryGetValue("frequency", out obj))
		{
			// Convert.ToInt32 accepts numeric types or numeric strings; without a "frequency" key
			// the old target stays.
			fuzzedTargetFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, Convert.ToInt32(obj));
		}
	}

	public void ResetCurrentFrequency()
	{
		fuzzedCurrentFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
	}

	public void UpdateCurrentFrequency(int amount)
	{
		fuzzedCurrentFrequency = FuzzedInt.CreateAndAdd(ref ConditionalInfo.conditionalCoefficients, fuzzedCurrentFrequency, amount);
	}

	public ConditionalID target;
	private FuzzedInt fuzzedCurrentFrequency;
	private FuzzedInt fuzzedTargetFrequency;
	public string extraData;
	public string currentPackageId;
}
