using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The device id and the auth data the game adds to server requests whose transport asks for it.
/// </summary>
public static class LANRATRAUtility
{
	public static string GetDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	/// <summary>
	/// Appends the request time (UTC ticks) and a SHA-256 digest of the body and that time, so
	/// the server can tell the body it receives is the one sent at that time.
	/// </summary>
	public static string PostAuthFunc(string url, ServerTransportData data, byte[] postData, long timeInTicksUTC)
	{
		byte[] time = Encoding.UTF8.GetBytes(timeInTicksUTC.ToString());
		byte[] signed = new byte[(postData == null ? 0 : postData.Length) + time.Length];
		if (postData != null)
		{
			postData.CopyTo(signed, 0);
		}
		time.CopyTo(signed, signed.Length - time.Length);
		string digest;
		using (SHA256 sha = SHA256.Create())
		{
			digest = BitConverter.ToString(sha.ComputeHash(signed)).Replace("-", string.Empty).ToLowerInvariant();
		}
		return url + (url.Contains("?") ? "&" : "?") + "ts=" + timeInTicksUTC + "&sig=" + digest;
	}
}
