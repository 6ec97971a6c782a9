using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Local files under Application.persistentDataPath, and the local profiles: key/value stores,
/// each kept in its own file (Profiles/&lt;name&gt;.json) and written on every change. The profile
/// "default" is the root profile: the *Root reads use it whichever profile is loaded.
/// </summary>
public static class IOUtil
{
	private const string ROOT_PROFILE = "default";

	private static readonly object s_logLock = new object();
	private static string s_profileName = ROOT_PROFILE;
	private static Dictionary<string, string> s_profile;
	private static Dictionary<string, string> s_rootProfile;

	/// <summary>
	/// The path of fileName in the given folder under the data path; the folder is created.
	/// </summary>
	public static string GetLocalFilePath(string fileName, string folder)
	{
		string directory = Path.Combine(Application.persistentDataPath, folder);
		Directory.CreateDirectory(directory);
		return Path.Combine(directory, fileName);
	}

	/// <summary>
	/// Excluding a path from the device's cloud backup is an iOS file attribute; this desktop
	/// build has no such backup, so there is nothing to mark.
	/// </summary>
	public static void DeviceSetNoBackup(string path)
	{
	}

	/// <summary>
	/// The file's text, or null when there is no such file.
	/// </summary>
	public static string ReadTextFile(string path)
	{
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static void WriteTextFile(string path, string text)
	{
		File.WriteAllText(path, text);
	}

	public static byte[] ReadFileBytes(string path)
	{
		return File.ReadAllBytes(path);
	}

	/// <summary>
	/// Appends to Logs/log.txt; the file logger of DBG.
	/// </summary>
	public static void WriteToLogFile(string text)
	{
		lock (s_logLock)
		{
			File.AppendAllText(GetLocalFilePath("log.txt", "Logs"), text + "\n");
		}
	}

	/// <summary>
	/// Loading a profile other than the root records it in the root as "last_profile", which the
	/// next start loads again; loading the root itself leaves that record alone.
	/// </summary>
	public static void CreateOrLoadLocalProfile(string name)
	{
		s_profileName = name;
		if (name == ROOT_PROFILE)
		{
			s_profile = RootProfile();
			return;
		}
		s_profile = LoadProfile(name);
		WriteProfileValue(RootProfile(), ROOT_PROFILE, "last_profile", name);
	}

	/// <summary>
	/// Writes the loaded profile out and unloads it; a later read loads it again.
	/// </summary>
	public static void CloseLocalProfile()
	{
		if (s_profile != null)
		{
			SaveProfile(s_profileName, s_profile);
			s_profile = null;
		}
	}

	public static string ReadValueFromLocalProfile(string key, string defaultValue)
	{
		string value;
		return Profile().TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void WriteValueToLocalProfile(string key, string value)
	{
		WriteProfileValue(Profile(), s_profileName, key, value);
	}

	public static bool HasIntValueInLocalProfile(string key)
	{
		int value;
		return TryReadInt(Profile(), key, out value);
	}

	public static int ReadIntValueFromLocalProfile(string key, int defaultValue = 0)
	{
		int value;
		return TryReadInt(Profile(), key, out value) ? value : defaultValue;
	}

	public static void WriteIntValueToLocalProfile(string key, int value)
	{
		WriteValueToLocalProfile(key, value.ToString());
	}

	/// <summary>
	/// The value kept for key in the given slot (stored under "key_slot").
	/// </summary>
	public static int ReadIntValueFromLocalProfile2(string key, int slot, int defaultValue)
	{
		return ReadIntValueFromLocalProfile(key + "_" + slot, defaultValue);
	}

	public static void WriteIntValueToLocalProfile2(string key, int slot, int value)
	{
		WriteIntValueToLocalProfile(key + "_" + slot, value);
	}

	public static string ReadValueFromLocalProfileRoot(string key, string defaultValue)
	{
		string value;
		return RootProfile().TryGetValue(key, out value) ? value : defaultValue;
	}

	/// <summary>
	/// Accepts "true"/"false" in any case and integers (non-zero is true).
	/// </summary>
	public static bool ReadBoolFromLocalProfileRoot(string key, bool defaultValue)
	{
		string text;
		if (!RootProfile().TryGetValue(key, out text))
		{
			return defaultValue;
		}
		bool value;
		int number;
		if (bool.TryParse(text, out value))
		{
			return value;
		}
		return int.TryParse(text, out number) ? number != 0 : defaultValue;
	}

	private static Dictionary<string, string> Profile()
	{
		if (s_profile == null)
		{
			s_profile = s_profileName == ROOT_PROFILE ? RootProfile() : LoadProfile(s_profileName);
		}
		return s_profile;
	}

	private static Dictionary<string, string> RootProfile()
	{
		if (s_rootProfile == null)
		{
			s_rootProfile = LoadProfile(ROOT_PROFILE);
		}
		return s_rootProfile;
	}

	private static bool TryReadInt(Dictionary<string, string> profile, string key, out int value)
	{
		string text;
		value = 0;
		return profile.TryGetValue(key, out text) && int.TryParse(text, out value);
	}

	private static void WriteProfileValue(Dictionary<string, string> profile, string name, string key, string value)
	{
		string old;
		if (profile.TryGetValue(key, out old) && old == value)
		{
			return;
		}
		profile[key] = value;
		SaveProfile(name, profile);
	}

	private static string ProfilePath(string name)
	{
		return GetLocalFilePath(name + ".json", "Profiles");
	}

	private static Dictionary<string, string> LoadProfile(string name)
	{
		string text = ReadTextFile(ProfilePath(name));
		Dictionary<string, string> profile = text == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
		return profile ?? new Dictionary<string, string>();
	}

	private static void SaveProfile(string name, Dictionary<string, string> profile)
	{
		WriteTextFile(ProfilePath(name), JsonConvert.SerializeObject(profile, Formatting.Indented));
	}
}
