/*
 * Tests log in at the in-process server up to the refused signature check. They then call Main's
 * private post-check steps by reflection and run frames until the simulation has taken in every
 * queued entity. From there each test saves, pauses, resets, logs in again or changes state, and
 * reads the result back from the server's blobs and object store, the local log file or Main's
 * private fields. Frame counts come from the game's timing constants at 30 frames a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The session jobs (JOBS.md 4-9, 14, 15). Most sit behind the package-signature check, which
/// refuses here: they start on the server path up to that refusal and then run the code LoadPlayer
/// runs after the check.
/// </summary>
[Collection("engine")]
public class SessionTests : GameTestBase
{
	/// <summary>
	/// Public and non-public instance members, so Main's private methods and fields can be reached
	/// by name.
	/// </summary>
	private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

	private static InProcessGameServer Server { get { return InProcessGameServer.instance; } }

	/// <summary>
	/// GetMethod by name alone throws AmbiguousMatchException if the name is overloaded, and gives
	/// null, so a NullReferenceException here, if it is absent.
	/// </summary>
	private static object Call(Main main, string method, params object[] args)
	{
		return typeof(Main).GetMethod(method, ANY).Invoke(main, args);
	}

	private static object Field(Main main, string name)
	{
		return typeof(Main).GetField(name, ANY).GetValue(main);
	}

	private static void SetField(Main main, string name, object value)
	{
		typeof(Main).GetField(name, ANY).SetValue(main, value);
	}

	private static void RunUntil(Func<bool> done)
	{
		// At most 3,000 frames, 100 s of game time; the assert after the loop turns a timeout into
		// a failure.
		for (int i = 0; i < 3000 && !done(); i++)
		{
			RunFrames(1);
		}
		Assert.True(done());
	}

	/// <summary>
	/// LoadPlayer has run up to the check, which refused.
	/// </summary>
	private static bool AtCheck()
	{
		return GlobalVars.inPersistenceError && GlobalVars.isLoadingPlayer;
	}

	/// <summary>
	/// The server path (profile key auto_login) up to the refused check.
	/// </summary>
	private static Main LoginToCheck()
	{
		// The key goes into the profile before BuildScene so the start takes the server path.
		IOUtil.CreateOrLoadLocalProfile("default");
		IOUtil.WriteValueToLocalProfile("auto_login", "true");
		Main main = Program.BuildScene();
		RunUntil(AtCheck);
		return main;
	}

	/// <summary>
	/// What LoadPlayer runs after FruitTreeVertexCheck, with the blobs the login answer carried;
	/// then frames until the simulation runs.
	/// </summary>
	private static void RunBehindCheck(Main main, bool newUser)
	{
		InProcessGameServer.User user = Server.GetUser(main.GetUserId());
		Dictionary<string, object> blobs = null;
		// A user whose model blob is not yet on the server, as for a new player, gets null blobs.
		// Otherwise the blobs are copied, and the stored objects are serialized into an objects
		// entry beside them.
		if (user.blobs.ContainsKey("model"))
		{
			blobs = user.blobs.ToDictionary(b => b.Key, b => (object)b.Value);
			blobs["objects"] = Util.JsonSerialize(Server.GetObjects(user.id));
		}
		// A nation left by LoginAtSpecificAge selects the specific-age path; clearing it
		// afterwards sends the next run down the normal one.
		if (Field(main, "m_specificNation") != null)
		{
			Call(main, "PreparePlayerAtSpecificAge", Field(main, "m_specificAge"), Field(main, "m_specificNation"));
		}
		else
		{
			Call(main, "PreparePlayerWorld", blobs, newUser);
		}
		main.LoadAttackAndDefenseHistory(() => { });
		SetField(main, "m_specificNation", null);
		// Waits for the queue of entities to be added to empty as well, so the object lists are
		// complete when the test reads them.
		RunUntil(() => main.IsSimulationRunning() && ((System.Collections.ICollection)Field(main, "m_entitiesToAddQueue")).Count == 0);
	}

	private static Main NewPlayerBehindCheck()
	{
		Main main = LoginToCheck();
		RunBehindCheck(main, true);
		return main;
	}

	private static int SavedStat(int userId, string stat)
	{
		Dictionary<string, object> model = Util.JsonDeserialize<Dictionary<string, object>>(Server.GetUser(userId).blobs["model"]);
		// Convert.ToInt32 accepts whichever numeric type the JSON reader produced for the stat.
		return Convert.ToInt32(((Dictionary<string, object>)model["stats"])[stat]);
	}

	private static List<string> Ids(IEnumerable<EntityController> entities)
	{
		// Ordinal sorting makes the comparisons independent of order and culture; duplicates are
		// kept.
		return entities.Select(ec => Tag.GetStringFromTag(ec.entityId)).OrderBy(id => id, StringComparer.Ordinal).ToList();
	}

	[Fact]
	public void SessionWritesReachTheServerAndComeBackThroughRestoreHomeObjects()
	{
		Main main = NewPlayerBehindCheck();
		int me = main.pm.id.id;
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		EntityController mine = GameObjectFactory.CreateEntityByConfig(TagEnum.GoldMine, main.pm);
		Vector3 spot;
		Util.FindCanPlaceSpot(mine, out spot, Vector3.zero);
		mine.ForcePosition(spot);
		main.AddToSimulation(mine);
		// InsertEntity writes the mine to the server store, and deleting the house removes it
		// there, which the stored ids check below.
		main.InsertEntity(mine);
		main.DeleteGameObject(house);
		main.pm.SimAdd(TagEnum.GOLD, 77);
		main.SavePlayerModel();
		main.SavePlayerState();
		main.SaveCampaignData();
		// The flush interval in frames plus two spare frames, so the queued saves have reached the
		// server.
		RunFrames((int)(GlobalVars.FLUSH_TIME_SEC * 30) + 2);

		Assert.Equal(main.pm.GetTotalStat(TagEnum.GOLD), SavedStat(me, "GOLD"));
		// The five blobs are exactly model, player status, campaign, quest and achievement.
		Assert.Equal(new[] { "achievement", "campaign", "model", "playerstatusmodel", "quest" }, Server.GetUser(me).blobs.Keys.OrderBy(k => k));
		List<string> stored = Server.GetObjects(me).Keys.ToList();
		Assert.Contains(mine.uniqueId.ToString(), stored);
		Assert.DoesNotContain(house.uniqueId.ToString(), stored);

		List<EntityController> restored = null;
		// The callback fires within two frames and restores exactly the ids in the store.
		main.RestoreHomeObjects(list => restored = list);
		RunFrames(2);
		Assert.Equal(stored.OrderBy(id => id), restored.Select(ec => ec.uniqueId.ToString()).OrderBy(id => id));
	}

	[Fact]
	public void PauseFlushesResumeGoesOnQuitClosesAndTheClockWarps()
	{
		Main main = NewPlayerBehindCheck();
		main.pm.SimAdd(TagEnum.STAT_FTUE_INITIAL_FINISHED, 1);
		main.pm.SimAdd(TagEnum.GOLD, 5);
		main.SavePlayerModel();
		// A queued analytics error gives the pause something to write to events.json.
		Analytics.GetEvent<ErrorEvent>().Error("test", "pause", string.Empty);
		main.OnApplicationPause(true);
		// The pause saves the model at once, with no frames run in between.
		Assert.Equal(main.pm.GetTotalStat(TagEnum.GOLD), SavedStat(main.pm.id.id, "GOLD"));
		Assert.True(System.IO.File.Exists(IOUtil.GetLocalFilePath("events.json", "Analytics")));
		main.OnApplicationPause(false);
		Assert.False(GlobalVars.isWakingUp);
		Assert.False(main.IsTimeCheating());

		double before = Main.getTime();
		main.TimeWarp(3600);
		// No frames run, so the clock moves by the warp plus only a few seconds of real time.
		Assert.InRange(Main.getTime() - before, 3600, 3610);

		// Last input one second past the AFK limit; the division turns its milliseconds into the
		// seconds GetLocalTime uses.
		GlobalVars.lastInputTime = Main.GetLocalTime() - GlobalVars.AFK_TIME_MILLIS / 1000 - 1;
		RunFrames((int)(GlobalVars.IDLE_CHECK_HEARTBEAT_SECONDS * 30) + 2);
		Assert.True(GlobalVars.isPossiblyIdle);

		Engine.SendApplicationQuit();
		main.GetServer().LoadFullAttackHistory(main.pm.id, list => { });
		// After quit a server call reports not_connected.
		Assert.Equal("not_connected", main.GetServer().GetErrorType());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ALongPauseOrAServerTimeJumpIsTimeCheatingAndSoftResets(bool longPause)
	{
		Main main = NewPlayerBehindCheck();
		main.OnApplicationPause(true);
		if (longPause)
		{
			// Puts the pause start one second past the reset limit.
			SetField(main, "m_pauseStartTime", Main.GetLocalTime() - GlobalVars.PauseTimeForReset - 1);
		}
		else
		{
			// Puts the server clock five seconds past the error limit, in milliseconds.
			Server.clockOffsetMillis = (long)(GlobalVars.TIME_BEHIND_FOR_ERROR + 5) * 1000;
		}
		main.OnApplicationPause(false);
		Assert.True(main.IsTimeCheating());
		// Either case counts as time cheating and starts exactly one soft reset.
		Assert.Equal(1, main.SoftResetCounter);
	}

	[Fact]
	public void SoftResetLogsInAgainAndBringsTheStoredWorldBack()
	{
		Main main = NewPlayerBehindCheck();
		// One flush first, so the world is in the store before the reset.
		RunFrames((int)(GlobalVars.FLUSH_TIME_SEC * 30) + 2);
		List<string> before = Ids(main.GetObjectsInSimulation());
		main.SoftReset();
		Assert.False(main.IsSimulationRunning());
		RunUntil(AtCheck);
		RunBehindCheck(main, false);
		Assert.Equal(before, Ids(main.GetObjectsInSimulation()));
		// The relogin finds the same user rather than creating a second.
		Assert.Single(Server.users);
	}

	[Fact]
	public void ResetForChangesRunsOneSoftResetInitHowEverOftenItIsCalled()
	{
		Main main = NewPlayerBehindCheck();
		Func<int> runs = () => LogLines().Count(l => l.Contains("InitOtherGameSystemsOnSoftReset took"));
		int before = runs();
		// With localization marked incomplete, both calls wait instead of starting the soft-reset
		// init.
		SetField(main, "initLocComplete", false);
		main.ResetForChanges();
		main.ResetForChanges();
		SetField(main, "initLocComplete", true);
		RunFrames(3);
		// Counted from the log line the init writes, the two calls lead to exactly one run once
		// localization is marked complete again.
		Assert.Equal(before + 1, runs());
	}

	[Fact]
	public void NewPlayerGetsTheStartingMapAndASpecificAgeItsAgeMap()
	{
		Main main = NewPlayerBehindCheck();
		RunFrames((int)(GlobalVars.FLUSH_TIME_SEC * 30) + 2);
		Assert.Equal(new[] { "GoldMine", "food_mine", "house", "tilesetter", "town_hall" }, Ids(main.GetObjectsInSimulation()));
		Assert.Equal(GlobalVars.STARTING_GEMS, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Equal(GlobalVars.STARTING_GEMS, SavedStat(main.pm.id.id, "GEMS"));

		// The specific-age login creates a second user whose world holds only the tilesetter and
		// the town hall.
		main.LoginAtSpecificAge(2, "DEFAULT");
		RunUntil(AtCheck);
		RunBehindCheck(main, true);
		Assert.Equal(2, Server.users.Count);
		Assert.Equal(3, main.pm.GetAge());
		Assert.Equal(new[] { "tilesetter", "town_hall" }, Ids(main.GetObjectsInSimulation()));

		PlayerModel visited = new PlayerModel();
		// The world file loads into a separate player model, and the 12 entities it brings belong
		// to that model.
		main.LoadJustWorldByFile(visited, "devStartingMap");
		RunUntil(() => GlobalVars.isWorldFinishedPopulating);
		Assert.Equal(12, main.GetObjectsInSimulation().Count(ec => ec.pm == visited));
	}

	[Fact]
	public void LoginByIdLoadsThatPlayerAndLoginKeepGivesTheWorldToANewPlayer()
	{
		Main main = NewPlayerBehindCheck();
		InProcessGameServer.User other = Server.CreateUser("other");
		Server.SetBlob(other.id, "model", "{\"stats\":{\"GOLD\":4321}}");
		// The stored world holds only a town hall; the tilesetter appears after load as well.
		Server.PutObject(other.id, 1, "{\"entityId\":\"town_hall\",\"uniqueId\":1,\"level\":1,\"x\":0,\"y\":0}");
		main.LoginByID(other.id, true);
		RunUntil(AtCheck);
		RunBehindCheck(main, false);
		Assert.Equal(other.id, main.pm.id.id);
		Assert.Equal(4321, main.pm.GetTotalStat(TagEnum.GOLD));
		Assert.Equal(new[] { "tilesetter", "town_hall" }, Ids(main.GetObjectsInSimulation()));

		main.LoginAndKeepWorld();
		RunUntil(AtCheck);
		// Login-keep creates the server's third user; PreparePlayerWithExistingWorld then gives it
		// the loaded world and 4,321 gold.
		Call(main, "PreparePlayerWithExistingWorld");
		RunFrames(2);
		Assert.Equal(3, main.pm.id.id);
		Assert.Equal(4321, SavedStat(3, "GOLD"));
		Assert.Equal(new[] { "tilesetter", "town_hall" }, Ids(main.GetObjectsInSimulation()));
		Assert.False((bool)Field(main, "isInLoginKeep"));
		int steps = main.GetFixedUpdateCount();
		RunFrames(30);
		Assert.True(main.IsSimulationRunning());
		// The fixed step count rising over 30 frames shows the game ticking after login-keep.
		Assert.True(main.GetFixedUpdateCount() > steps);
	}

	[Fact]
	public void HistoryKeepsThePlayersBattlesNewestFirstAndDropsWorldWarAndOthers()
	{
		Main main = NewPlayerBehindCheck();
		PlayerID me = main.pm.id;
		PlayerID foe = new PlayerID { id = 50 };
		PlayerID stranger = new PlayerID { id = 60 };
		Func<PlayerID, PlayerID, double, bool, AttackHistoryData> battle = (a, d, t, ww) =>
		{
			AttackHistoryData ahd = new AttackHistoryData { attacker = a, attackee = d, attackTime = t, isWorldWar = ww };
			Server.AddAttackHistory(ahd, null);
			return ahd;
		};
		AttackHistoryData older = battle(me, foe, 1, false);
		AttackHistoryData newer = battle(me, foe, 5, false);
		AttackHistoryData defence = battle(foe, me, 3, false);
		// A world-war battle and one between foe and stranger are stored but must not come back.
		battle(me, foe, 9, true);
		battle(foe, stranger, 7, false);
		bool done = false;
		main.LoadAttackAndDefenseHistory(() => done = true);
		RunFrames(2);
		Assert.True(done);
		// Attacks come newest first (5 before 1); the defence at time 3 is the only defence.
		Assert.Equal(new[] { newer, older }, main.getPlayerAttackHistory());
		Assert.Equal(new[] { defence }, main.getPlayerDefenseHistory());
	}

	[Fact]
	public void MapEditPromptAsksOnceAndBlockingScreensStopTheGame()
	{
		Main main = LoginToCheck();
		// A model blob, even empty, sends RunBehindCheck down the stored-blobs path.
		Server.SetBlob(main.GetUserId(), "model", "{}");
		IOUtil.WriteIntValueToLocalProfile(GlobalVars.MAP_EDIT_KEY, 1);
		RunBehindCheck(main, false);
		WinMgr.GetInstance().GetOpenPopup().Cancel();
		// The map-edit prompt appears for the stored key, and Cancel sets the key back to 0, so
		// the prompt is not asked again.
		Assert.Equal(0, IOUtil.ReadIntValueFromLocalProfile(GlobalVars.MAP_EDIT_KEY));

		main.ShowServerMaintenanceScreen("back soon");
		Assert.Equal("back soon", EtceteraAndroid.alerts.Last().message);
		// With the minimum client version out of reach, OK on the maintenance alert leads to the
		// app-update block: logged out, simulation stopped, popup open.
		Server.minimumClientVersion = int.MaxValue;
		EtceteraAndroidManager.alertButtonClicked("ok");
		RunUntil(() => GlobalVars.isInRequiresAppUpdate);
		Assert.False(main.IsLoggedIn());
		Assert.False(main.IsSimulationRunning());
		Assert.NotNull(WinMgr.GetInstance().GetOpenPopup());
	}

	[Fact]
	public void AMapEditLeftOpenIsSavedOnCloseAndOkResumesItAfterTheNextLogin()
	{
		Main main = NewPlayerBehindCheck();
		RunFrames((int)(GlobalVars.FLUSH_TIME_SEC * 30) + 2);
		EntityController house = main.tagQuery.GetOne(TagEnum.house);
		WinMgr.GetInstance().mapEditorWin.GetComponent<MapEditorWinController>().StartMapEditorMode(false);
		Vector3 moved = house.isobody.position + new Vector3(2, 1, 0);
		house.isobody.ForcePosition2(moved);
		// The soft reset leaves the editor while the house's new place is kept.
		main.SoftReset();
		Assert.False(GlobalVars.inMapEditorMode);
		RunUntil(AtCheck);
		RunBehindCheck(main, false);
		// OK on the prompt after login reopens the editor with the house at its moved place and
		// clears the key.
		WinMgr.GetInstance().GetOpenPopup().DoAndHide();
		Assert.True(GlobalVars.inMapEditorMode);
		Assert.Equal(moved, main.GetObjectByUniqueId(house.uniqueId).isobody.position);
		Assert.Equal(0, IOUtil.ReadIntValueFromLocalProfile(GlobalVars.MAP_EDIT_KEY));
	}

	[Fact]
	public void ForcedServerLogsReachTheServerBatchAndAreFlushed()
	{
		LoginToCheck();
		Assert.Contains("[Splunk batch of 1]", LogLines());
		Util.ForceSplunkLog("forced", false);
		Assert.DoesNotContain("  [INFO][Server] forced", LogLines());
		// The forced line appears only after a further 3 s and two frames, when the queued batch
		// is written to the log.
		RunFrames(3 * 30 + 2);
		Assert.Contains("  [INFO][Server] forced", LogLines());

		// The crash handler reports an exception that was never thrown, so has no target site.
		typeof(Main).GetMethod("OnUnhandledException", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new Exception("never thrown"), false) });
		// Invoked with a null sender and an exception that was never thrown, the handler still
		// logs it.
		Assert.Contains(LogLines(), l => l.Contains("Exception: System.Exception: never thrown"));
	}

	[Fact]
	public void LagWatchdogFlushesAndChatRunWhileTheGameRuns()
	{
		Main main = NewPlayerBehindCheck();
		main.pm.Alliance = new Clan2 { id = 7 };
		RunFrames(2);
		// An alliance starts chat within two frames; RestartChat clears the flag and chat starts
		// again.
		Assert.True((bool)Field(main, "initChatComplete"));
		main.RestartChat();
		Assert.False((bool)Field(main, "initChatComplete"));
		RunFrames(2);
		Assert.True((bool)Field(main, "initChatComplete"));

		Analytics.GetEvent<ErrorEvent>().Error("test", "flush", string.Empty);
		int dispatched = Analytics.dispatched.Count;
		RunFrames((int)(GlobalVars.ANALYTICS_FLUSH_TIME_SEC * 30) + 2);
		Assert.True(Analytics.dispatched.Count > dispatched);
		// After the analytics flush interval the error is dispatched and the queue is empty.
		Assert.Empty(Analytics.queue);

		Server.clockOffsetMillis = (long)(GlobalVars.TIME_BEHIND_FOR_ERROR + 5) * 1000;
		RunFrames(5 * 30 + 2);
		// With the server clock ahead of the error limit the watchdog shows the network error
		// popup within five seconds.
		Assert.True(GlobalVars.hasShownNetworkErrorPopup);
	}

	[Fact]
	public void ShouldPersistLetsThroughHomeRealAttacksModelSavesInAttacksAndTheLoginKeep()
	{
		Main main = NewPlayerBehindCheck();
		// fromModel is true for model saves.
		Func<bool, bool> persist = fromModel => (bool)Call(main, "ShouldPersist", fromModel);
		Assert.True(persist(false));
		foreach (Main.GamePlayState state in new[] { Main.GamePlayState.Visit, Main.GamePlayState.Replay, Main.GamePlayState.Attack_Friendly_Battle })
		{
			SetField(main, "m_currentPlayState", state);
			// Visit, replay and friendly battle never persist, even for model saves.
			Assert.False(persist(true));
		}
		SetField(main, "m_currentPlayState", Main.GamePlayState.Attack_Single_Player);
		Assert.False(persist(false));
		// A single-player attack persists only model saves; a multi-player attack against a real
		// person persists both.
		Assert.True(persist(true));
		SetField(main, "m_currentPlayState", Main.GamePlayState.Attack_Multi_Player);
		SetField(main, "m_currentBattleConfig", new BattleConfig { gameState = Main.GamePlayState.Attack_Multi_Player, isAttackingRealPerson = true });
		Assert.True(persist(false));
		SetField(main, "m_currentPlayState", Main.GamePlayState.Home);
		GlobalVars.inMapEditorMode = true;
		// Map-editor mode, god mode and an unloaded player each block persisting; the login keep
		// allows it again.
		Assert.False(persist(true));
		GlobalVars.inMapEditorMode = false;
		main.ToggleGodMode();
		Assert.False(persist(true));
		main.ToggleGodMode();
		SetField(main, "m_isPlayerLoaded", false);
		Assert.False(persist(true));
		SetField(main, "isInLoginKeep", true);
		Assert.True(persist(false));
	}

	[Fact]
	public void SavingAnotherPlayersModelClearsThatModelsCloudChunk()
	{
		Main main = NewPlayerBehindCheck();
		InProcessGameServer.User user = Server.CreateUser("other");
		PlayerModel other = new PlayerModel();
		other.id = new PlayerID { id = user.id };
		other.SimAdd(TagEnum.FOOD, 3);
		main.pm.SimAdd(TagEnum.GOLD, 5);
		main.SavePlayerModel(other);
		Assert.Equal(3, SavedStat(user.id, "FOOD"));
		// Saving another player's model stores its food and empties its cloud chunk, while the
		// home player's chunk is left filled.
		Assert.Empty((Dictionary<string, object>)other.GetSaveData(true, false)["cloudChunk"]);
		Assert.NotEmpty((Dictionary<string, object>)main.pm.GetSaveData(true, false)["cloudChunk"]);
	}

	[Theory]
	[InlineData(1, false)]
	[InlineData(4, true)]
	public void NotificationPermissionIsAskedAgainOnlyAfterTheRescheduleDays(int daysSinceAsked, bool askAgain)
	{
		GlobalVars.NotificationFilteringEnabled = true;
		Main main = LoginToCheck();
		// Multiplying seconds by 1/86400 gives whole days.
		int today = (int)(Main.getTime() * 0.0000115740740741f);
		Server.SetBlob(main.GetUserId(), "model", "{\"stats\":{\"STAT_FTUE_INITIAL_FINISHED\":1,\"STAT_CAN_ASK_FOR_LOCAL_NOTIFS\":1,\"STAT_REGISTER_FOR_LOCAL_NOTIFS\":1,\"STAT_LOCAL_NOTIF_ASK_TIME_DAYS\":" + (today - daysSinceAsked) + "}}");
		RunBehindCheck(main, false);
		Assert.Equal(askAgain ? 2 : 1, main.pm.GetTotalStat(TagEnum.STAT_REGISTER_FOR_LOCAL_NOTIFS));
		// Asked 1 day ago, the stat stays at 1 with the old day; asked 4 days ago, it is asked
		// again, rising to 2 with today as the new day.
		Assert.Equal(askAgain ? today : today - daysSinceAsked, main.pm.GetTotalStat(TagEnum.STAT_LOCAL_NOTIF_ASK_TIME_DAYS));
	}
}
