/// <summary>
/// How each ConditionalID is counted and judged by ConditionalInfo.
/// </summary>
public static class SaleCondition
{
	/// <summary>
	/// Passes once the sale or package named by its extraData has ended.
	/// </summary>
	public static bool IsExpiration(ConditionalID id)
	{
		return id == ConditionalID.SaleExpired || id == ConditionalID.PackageExpired;
	}

	/// <summary>
	/// Counts only after a gap since the last such action (the last login).
	/// </summary>
	public static bool IsLastTimeSince(ConditionalID id)
	{
		return id == ConditionalID.LastLogin;
	}

	/// <summary>
	/// Needs extraData naming what it is about; without it the condition never matches.
	/// </summary>
	public static bool ReqExtraData(ConditionalID id)
	{
		return IsExpiration(id);
	}

	/// <summary>
	/// Each action replaces the count instead of adding to it. None of the known ids does.
	/// </summary>
	public static bool IsReqReset(ConditionalID id)
	{
		return false;
	}

	/// <summary>
	/// Passes while the count stays at or under the target. None of the known ids does.
	/// </summary>
	public static bool IsMinThreshold(ConditionalID id)
	{
		return false;
	}

	/// <summary>
	/// Passes only at exactly the target count. None of the known ids does.
	/// </summary>
	public static bool IsEqualCondition(ConditionalID id)
	{
		return false;
	}
}
