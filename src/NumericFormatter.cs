using System;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Formats numbers with group separators using LocMgr's culture, for example 1234567 gives
/// "1,234,567" in an en-US culture.
/// </summary>
public static class NumericFormatter
{
	#region Int Extensions
	
	/// <summary>
	/// Converts Int to delimited format based on current locale.
	/// </summary>
	/// <returns>The delimited sting version of the number</returns>
	public static string ToDelimitedString(this int i)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_int"))
		{
			return i.ToString("N0", LocMgr.instance.cultureInfo);
		}
	}
	#endregion
	#region Float Extensions
	
	/// <summary>
	/// Converts Float to delimited format based on current locale.
	/// </summary>
	/// <returns>The delimited sting version of the number</returns>
	public static string ToDelimitedString(this float i)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_float"))
		{
			// "N0" rounds to a whole number, so 2.5 and 1234.6 lose their fractions in the output.
			return i.ToString("N0", LocMgr.instance.cultureInfo);
		}
	}
	
	/// <summary>
	/// Converts Float to delimited format based on current locale.
	/// </summary>
	/// <param name="decimalPlaces">The decimal places.</param>
	/// <returns></returns>
	public static string ToDelimitedString(this float i, int decimalPlaces)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_float_decimalPlaces"))
		{
			return i.ToString("N" + decimalPlaces, LocMgr.instance.cultureInfo);
		}
	}
	#endregion
	#region Double Extensions
	
	/// <summary>
	/// Converts Double to delimited format based on current locale.
	/// </summary>
	/// <returns>The delimited sting version of the number</returns>
	public static string ToDelimitedString(this double i)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_double"))
		{
			return i.ToString("N0", LocMgr.instance.cultureInfo);
		}
	}
	#endregion
	#region String Extensions
	
	/// <summary>
	/// Converts numeric String to delimited format based on current locale.
	/// </summary>
	/// <returns>The delimited string version of the number</returns>
	public static string ToDelimitedString(this string s)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_string"))
		{
			// Only strings that fit in Int32 are formatted; anything else, including longer
			// numbers or decimals, comes back unchanged.
			int i;
			bool parsed = Int32.TryParse(s, out i);
			if (parsed)
			{
				return i.ToString("N0", LocMgr.instance.cultureInfo);
			}
			DBG.Log("Cannot convert non-numeric string to delmited string", DBG.LogSeverity.WARN);
			return s;
		}
	}
	#endregion
	#region Decimal Extensions
	
	/// <summary>
	/// Converts Decimal to delimited format based on current locale to two decimal places.
	/// </summary>
	/// <returns>The delimited sting version of the number</returns>
	public static string ToDelimitedString(this decimal i)
	{
		using (ScopeProfiler profiler = new ScopeProfiler("ToDelimitedString_decimal"))
		{
			// Decimals always get exactly two places, for example 3.1 gives "3.10".
			return i.ToString("N2", LocMgr.instance.cultureInfo);
		}
	}
	
	#endregion
}
