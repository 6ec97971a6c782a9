using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Does what Unity does when it loads the game's scene: creates the objects the scene holds and
/// that the code finds or reads from its inspector fields, wakes Main, then runs frames until the
/// home world is populated and the simulation is up, and a few seconds of game time more. The
/// game's log goes to the console as it is written; a summary follows.
/// </summary>
public static class Program
{
	private const float FRAME_TIME = 1f / 30f;
	private const float START_LIMIT_SECONDS = 120f;
	private const float RUN_ON_SECONDS = 5f;

	public static int Main(string[] args)
	{
		Resources.root = Path.Combine(AppContext.BaseDirectory, "Resources");
		// The root profile's auto_login picks Main's path: the desktop path, or with --auto-login
		// the server path, which ends at the signature check's popup (the host runs to its limit).
		IOUtil.CreateOrLoadLocalProfile("default");
		IOUtil.WriteValueToLocalProfile("auto_login", Array.IndexOf(args, "--auto-login") >= 0 ? "true" : "false");

		Main main = BuildScene();
		while (!main.IsSimulationRunning() && Time.time < START_LIMIT_SECONDS && !Engine.quitRequested)
		{
			Engine.RunFrame(FRAME_TIME);
		}
		bool started = main.IsSimulationRunning();
		float until = Time.time + RUN_ON_SECONDS;
		while (started && Time.time < until && !Engine.quitRequested)
		{
			Engine.RunFrame(FRAME_TIME);
		}
		if (Engine.quitRequested)
		{
			Engine.SendApplicationQuit();
		}
		PrintSummary(main, started);
		return started ? 0 : 1;
	}

	/// <summary>
	/// The scene: cameras, the UI roots with the children the code looks up by name, the WinMgr,
	/// BuildVersion, Adjust and InitCoroutines objects, the no-troop-zone display and the tileset
	/// parent, and last the object carrying Main, whose inspector fields are set before it wakes.
	/// </summary>
	public static Main BuildScene()
	{
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();

		GameObject uiRoot = new GameObject("UI Root");
		GameObject uiCamera = Child(uiRoot, "UI Camera");
		uiCamera.AddComponent<Camera>();
		GameObject safeUIRoot = Child(uiRoot, "Safe UI Root");
		GameObject notifications = Child(uiRoot, "Off-Screen Notifications");
		Child(notifications, "DefaultBounds").AddComponent<UIPanel>();
		Child(notifications, "SelectedBounds").AddComponent<UIPanel>();

		new GameObject("WinMgr").AddComponent<WinMgr>();
		new GameObject("BuildVersion").AddComponent<BuildVersion>();
		new GameObject("Adjust").AddComponent<com.adjust.sdk.Adjust>();
		InitCoroutines initCoroutines = new GameObject("InitCoroutines").AddComponent<InitCoroutines>();
		GameObject noTroopsZoneManager = new GameObject("NoTroopsZoneManager");
		noTroopsZoneManager.AddComponent<NoTroopsZoneManager>();
		GameObject tilesets = new GameObject("Tilesets");

		GameObject mainObject = new GameObject("Main");
		mainObject.SetActive(false);
		Main main = mainObject.AddComponent<Main>();
		main.uiRoot = uiRoot;
		main.safeUIRoot = safeUIRoot;
		main.uiCamera = uiCamera;
		main.initCoroutines = initCoroutines;
		main.noTroopsZoneManager = noTroopsZoneManager;
		main.tilesets = tilesets;
		mainObject.SetActive(true);
		return main;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	private static void PrintSummary(Main main, bool started)
	{
		Console.WriteLine();
		Console.WriteLine("=== Summary after " + Time.time.ToString("0.0") + " s of game time ===");
		Console.WriteLine("Simulation running: " + started + " (world populated: " + GlobalVars.isWorldFinishedPopulating + ", fixed steps since the world loaded: " + main.GetFixedUpdateCount() + ")");
		Console.WriteLine("Play state: " + main.State);
		WinMgr winMgr = WinMgr.GetInstance();
		if (winMgr != null)
		{
			Console.WriteLine("Loading screen up: " + winMgr.IsLoadingWinActive());
			PopupWinController popup = winMgr.GetOpenPopup();
			if (popup != null)
			{
				Console.WriteLine("Popup: " + popup.titleLabel.text + ": " + popup.bodyLabel.text);
			}
			HudWinController hud = winMgr.hudWin;
			if (hud != null && hud.gameObject.activeSelf)
			{
				Console.WriteLine("HUD: gold " + hud.goldAmount.text + " (" + hud.maxGoldAmount.text + "), food " + hud.foodAmount.text + " (" + hud.maxFoodAmount.text + "), gems " + hud.curGemAmount.text + ", level " + hud.levelAmount.text);
			}
		}
		SortedDictionary<string, int> counts = new SortedDictionary<string, int>();
		List<string> picks = new List<string>();
		List<EntityController> entities = main.GetObjectsInSimulation();
		if (entities != null)
		{
			foreach (EntityController ec in entities)
			{
				string id = Tag.GetStringFromTag(ec.entityId);
				int count;
				counts.TryGetValue(id, out count);
				counts[id] = count + 1;
				Transform pick = ec.transform.Find("GuitarPick");
				if (pick != null && pick.gameObject.activeSelf) picks.Add(id);
			}
		}
		Console.WriteLine("Entities in the simulation: " + (entities == null ? 0 : entities.Count));
		foreach (KeyValuePair<string, int> entry in counts)
		{
			Console.WriteLine("  " + entry.Key + ": " + entry.Value);
		}
		Console.WriteLine("Picks up (something to collect or refill): " + string.Join(", ", picks));
		PlayerModel pm = main.pm;
		if (pm != null)
		{
			Console.WriteLine("Player " + pm.id.name + " (" + pm.id.id + "), level " + pm.GetLevel());
			foreach (TagEnum resource in new TagEnum[] { TagEnum.GOLD, TagEnum.FOOD, TagEnum.OIL, TagEnum.GEMS, TagEnum.XP })
			{
				int max = pm.GetTotalMaxStat(resource);
				Console.WriteLine("  " + resource + ": " + pm.GetTotalStat(resource) + (max > 0 ? " / " + max : string.Empty));
			}
		}
	}
}
