using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A fresh process for each test, as far as the game can tell: the engine emptied, the static
/// state of the game (its singletons, GlobalVars, the in-process server) and of the plug-in
/// stand-ins back to its initial values and its local files in a new folder. StartGame runs the desktop start to the living home base.
/// </summary>
public abstract class GameTestBase : EngineTestBase
{
	private static readonly Dictionary<FieldInfo, object> s_initialStatics = new Dictionary<FieldInfo, object>();

	/// <summary>
	/// Notes the initial value of every static field of the game and the plug-ins (reading one
	/// runs its type's initializer); collections are noted by their items, since they are filled
	/// in place. The engine's own state is Engine.Reset's.
	/// </summary>
	static GameTestBase()
	{
		foreach (Type type in typeof(Main).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()))
		{
			if (type.ContainsGenericParameters || type.Namespace == "UnityEngine")
			{
				continue;
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsLiteral)
				{
					object value = field.GetValue(null);
					bool collection = value is Array || (value is IEnumerable && value.GetType().GetMethod("Clear", Type.EmptyTypes) != null);
					s_initialStatics[field] = collection ? ((IEnumerable)value).Cast<object>().ToList() : value;
				}
			}
		}
	}

	protected GameTestBase()
	{
		foreach (KeyValuePair<FieldInfo, object> entry in s_initialStatics)
		{
			ResetStatic(entry.Key, entry.Value);
		}
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
	}

	private static void ResetStatic(FieldInfo field, object initial)
	{
		List<object> items = initial as List<object>;
		if (items == null)
		{
			if (!field.IsInitOnly)
			{
				field.SetValue(null, initial);
			}
			return;
		}
		object current = field.GetValue(null);
		if (current is Array)
		{
			if (!field.IsInitOnly)
			{
				Array copy = Array.CreateInstance(field.FieldType.GetElementType(), items.Count);
				Array.Copy(items.ToArray(), copy, items.Count);
				field.SetValue(null, copy);
			}
			return;
		}
		if (current == null)
		{
			return;
		}
		current.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(current, null);
		IDictionary dictionary = current as IDictionary;
		foreach (object item in items)
		{
			if (dictionary != null)
			{
				DictionaryEntry pair = item is DictionaryEntry ? (DictionaryEntry)item : new DictionaryEntry(item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item));
				dictionary[pair.Key] = pair.Value;
			}
			else
			{
				current.GetType().GetMethod("Add", new Type[] { item.GetType() }).Invoke(current, new object[] { item });
			}
		}
	}

	protected Main StartGame()
	{
		Main main = Program.BuildScene();
		while (!main.IsSimulationRunning() && Time.time < 60f)
		{
			Engine.RunFrame(1f / 30f);
		}
		return main;
	}

	protected static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.RunFrame(1f / 30f);
		}
	}

	/// <summary>
	/// Saves on a device whose decimal separator is a comma and loads what was saved on one whose
	/// separator is a point.
	/// </summary>
	protected static void SaveAndLoadAcrossDecimalSeparators<T>(Func<T> save, Action<T> load)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			T saved = save();
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			load(saved);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	/// <summary>
	/// The game's log file, written out first.
	/// </summary>
	protected static string[] LogLines()
	{
		DBG.Update();
		return File.ReadAllLines(IOUtil.GetLocalFilePath("log.txt", "Logs"));
	}
}
