using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class BattleTests : GameTestBase
{
	/// <summary>
	/// The desktop home base, logged in as LoadPlayer leaves it just before the signature check:
	/// the player known to the server stand-in and the model carrying the player's id.
	/// </summary>
	private Main StartLoggedIn()
	{
		Main main = StartGame();
		main.player.id.id = InProcessGameServer.instance.CreateUser("attacker").id;
		main.pm.id = main.player.id;
		typeof(Main).GetField("m_isPlayerLoaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, true);
		return main;
	}

	/// <summary>
	/// A player saved on the server: a town hall and, out of the artillery's reach, a house.
	/// </summary>
	private static PlayerID SaveDefender()
	{
		InProcessGameServer server = InProcessGameServer.instance;
		PlayerID id = new PlayerID { id = server.CreateUser("defender").id, name = "Rival" };
		server.SetBlob(id.id, "model", "{\"id\":" + id.id + ",\"name\":\"Rival\",\"nation\":\"DEFAULT\"}");
		server.PutObject(id.id, 1, "{\"entityId\":\"town_hall\",\"uniqueId\":1,\"level\":1,\"x\":0,\"y\":0}");
		server.PutObject(id.id, 2, "{\"entityId\":\"house\",\"uniqueId\":2,\"level\":1,\"x\":12,\"y\":0}");
		return id;
	}

	/// <summary>
	/// Deploys a ninja, then shells the town hall; the house stands, so the clock ends the battle.
	/// </summary>
	private static void Fight(Main main)
	{
		GlobalVars.BATTLE_DURATION = 2f;
		RunFrames(10);
		main.QueueTroopRequest(new TroopRequest { model = new TroopModel(TagEnum.event_ninja, 1, TagEnum.DEFAULT, 1, 0, -1), position = new Vector3(-10, 0, 0) });
		RunFrames(5);
		main.QueueSpellCast(TagEnum.artillery, Vector3.zero, null, false);
		RunFrames(200);
	}

	private static List<string> HomeIds(Main main)
	{
		return main.GetObjectsInSimulation().Select(ec => Tag.GetStringFromTag(ec.entityId)).OrderBy(s => s).ToList();
	}

	[Fact]
	public void PredefinedMapAttackRunsToItsEndAndThePlayerIsHomeWithTheResults()
	{
		Main main = StartLoggedIn();
		List<string> home = HomeIds(main);
		int victories = main.pm.GetTotalStat(TagEnum.CAMPAIGN_VICTORIES);
		main.StartPredefinedMapAttack("outpostMap");
		Fight(main);
		Assert.True(GlobalVars.isInBattleCompletion);
		Assert.Equal(2, main.battleMgr.GetVictoryCount());
		Assert.True(main.battleMgr.DidTownHallGetDestroyed());

		main.GoHomeFromBattle();
		RunFrames(30);
		Assert.Equal(Main.GamePlayState.Home, main.State);
		Assert.Equal(home, HomeIds(main));
		Assert.Equal(1, main.pm.GetLifetimeQuestStat(TagEnum.campaign_victory));
		Assert.Equal(victories + 1, main.pm.GetTotalStat(TagEnum.CAMPAIGN_VICTORIES));
		Assert.Null(main.battleMgr.GetBattleConfig());
	}

	[Fact]
	public void AnAttackIsRecordedUploadedAndReplaysToTheSameResult()
	{
		Main main = StartLoggedIn();
		main.StartPlayerAttack(SaveDefender());
		Fight(main);
		RunFrames(5);
		InProcessGameServer.HistoryEntry saved = InProcessGameServer.instance.attackHistory.Single();
		Assert.Equal(2, saved.replay.summary.victoryCount);
		ReplayReachesTheSavedSummary(main, saved, 200);
	}

	/// <summary>
	/// Back home, the attack the server recorded is replayed and ends with the summary it saved.
	/// </summary>
	private static void ReplayReachesTheSavedSummary(Main main, InProcessGameServer.HistoryEntry saved, int frames)
	{
		main.GoHomeFromBattle();
		RunFrames(30);
		main.StartReplay(saved.replay, saved.data);
		RunFrames(frames);
		Assert.Equal(Main.GamePlayState.Replay, main.State);
		Replay.Summary replayed = new Replay.Summary();
		main.battleMgr.FillInReplaySummary(replayed);
		Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(saved.replay.summary), Newtonsoft.Json.JsonConvert.SerializeObject(replayed));
	}

	/// <summary>
	/// Five ninjas and no spell: they bring the farm down, its partisans hit back, and the replay
	/// of the battle reaches the same result.
	/// </summary>
	[Fact]
	public void TroopsInAttackModeBringABuildingDownAndItsPartisansHitBack()
	{
		Main main = StartLoggedIn();
		PlayerID defender = SaveDefender();
		InProcessGameServer.instance.PutObject(defender.id, 3, "{\"entityId\":\"food_mine\",\"uniqueId\":3,\"level\":1,\"x\":-12,\"y\":0}");
		main.StartPlayerAttack(defender);
		GlobalVars.BATTLE_DURATION = 10f;
		RunFrames(10);
		for (int i = 0; i < 5; i++)
		{
			main.QueueTroopRequest(new TroopRequest { model = new TroopModel(TagEnum.event_ninja, 1, TagEnum.DEFAULT, 1, 0, -1), position = new Vector3(-16, 0, 0) });
		}
		EntityController farm = main.GetObjectsInSimulation().Single(e => e.entityId == TagEnum.food_mine);
		RunFrames(60);
		Assert.True(farm.GetHealth() < farm.GetMaxHealth() && !farm.IsDead());
		RunFrames(240);
		Assert.True(farm.IsDead());
		List<EntityController> ninjas = main.GetObjectsInSimulation().Where(e => e.entityId == TagEnum.event_ninja).ToList();
		Assert.Contains(ninjas, n => n.GetHealth() < n.GetMaxHealth());
		RunFrames(150);
		InProcessGameServer.HistoryEntry saved = InProcessGameServer.instance.attackHistory.Single();
		Assert.Equal(33, saved.replay.summary.destroyedPercent);
		ReplayReachesTheSavedSummary(main, saved, 420);
	}

	[Fact]
	public void ASecondStartWhileOneIsStartingIsRefused()
	{
		Main main = StartLoggedIn();
		PlayerID rival = SaveDefender();
		main.StartPlayerAttack(rival);
		BattleConfig starting = main.battleMgr.GetBattleConfig();
		main.StartPlayerVisit(rival);
		main.StartWorldWarPlayerAttack(rival);
		Assert.Same(starting, main.battleMgr.GetBattleConfig());
		RunFrames(10);
		Assert.Equal(Main.GamePlayState.Attack_Multi_Player, main.State);
		Assert.False(GlobalVars.inStartPlayerAttack);
		Assert.Equal(new[] { "house", "town_hall" }, HomeIds(main));
	}

	[Fact]
	public void ASpellOnCooldownIsRefusedUntilItsCooldownHasRun()
	{
		Main main = StartLoggedIn();
		main.StartPredefinedMapAttack("outpostMap");
		RunFrames(10);
		main.QueueSpellCast(TagEnum.artillery, Vector3.zero, null, false);
		RunFrames(5);
		main.QueueSpellCast(TagEnum.artillery, new Vector3(12, 0, 0), null, false);
		RunFrames(5);
		Assert.Equal(2, main.battleMgr.GetVictoryCount());
		RunFrames(150);
		main.QueueSpellCast(TagEnum.artillery, new Vector3(12, 0, 0), null, false);
		RunFrames(5);
		Assert.Equal(3, main.battleMgr.GetVictoryCount());
	}

	[Fact]
	public void TheHomeBaseCachedBeforeABattleIsTheOneRestoredEvenAfterAnotherMap()
	{
		Main main = StartLoggedIn();
		List<string> home = HomeIds(main);
		main.StartPredefinedMapAttack("outpostMap");
		RunFrames(10);
		main.StartPredefinedMapAttack("outpostMap");
		RunFrames(10);
		Assert.Equal(new[] { "house", "town_hall" }, HomeIds(main));
		main.GoHomeFromBattle();
		RunFrames(30);
		Assert.Equal(home, HomeIds(main));
	}

	[Fact]
	public void AWorldWarVictoryAddsItsStarsToTheEventCountOnce()
	{
		Main main = StartLoggedIn();
		main.StartWorldWarPlayerAttack(SaveDefender());
		Fight(main);
		main.GoHomeFromBattle();
		RunFrames(30);
		Assert.Equal(2, main.pm.GetLifetimeQuestStat(TagEnum.mp_star_count));
		Assert.Equal(2, main.pm.GetLifetimeQuestStat(TagEnum.event_star_count));
	}

	/// <summary>
	/// The dev map's barracks holds 3 ninjas; Fight deploys one. A battle that gathers the home
	/// troops spends it from the home army (the camps and the server's barracks); the instant
	/// retrain brings it back once. A battle with troops of its own leaves the home army as it was.
	/// </summary>
	[Theory]
	[InlineData(true, 2)]
	[InlineData(false, 3)]
	public void TroopsSpentFromTheHomeArmyAreGoneAtHomeUntilRetrainedOnce(bool gatherHomeTroops, int left)
	{
		Main main = StartLoggedIn();
		if (gatherHomeTroops)
		{
			main.StartPlayerAttack(SaveDefender());
		}
		else
		{
			main.StartPredefinedSingleplayMapAttack_PredefinedTroops("outpostMap");
		}
		Fight(main);
		main.GoHomeFromBattle();
		RunFrames((int)(GlobalVars.FLUSH_TIME_SEC * 30) + 30);
		Assert.Equal(left, main.troopMgr.GetCurrentTroops()[TagEnum.event_ninja]);
		Assert.Contains("\"amount\":" + left, (string)InProcessGameServer.instance.GetObjects(main.pm.id.id)["6"]);
		for (int i = 0; i < 2; i++)
		{
			main.InstantRetrainPending = true;
			RunFrames(2);
			Assert.Equal(3, main.troopMgr.GetCurrentTroops()[TagEnum.event_ninja]);
		}
	}

	[Fact]
	public void AReplaySharedToTheAllianceChannelStartsTheCooldownAndTheNextShareWaits()
	{
		Main main = StartLoggedIn();
		main.pm.Alliance = new Clan2 { id = 7, name = "Allies" };
		RunFrames(2);
		AttackHistoryData ahd = new AttackHistoryData { replayUrl = "replays/1", replayVer = 1 };
		Assert.True(main.TryShareReplay(ahd));
		Assert.Contains("replays/1", Cyletix.Chat.CTChat.allianceChannels[7].Single());
		Assert.False(main.TryShareReplay(ahd));
		Assert.Single(Cyletix.Chat.CTChat.allianceChannels[7]);
		Assert.Contains(LogLines(), l => l.Contains("You can share another replay in"));
	}

	/// <summary>
	/// A turtle ship casting artillery fires its cannons: the town hall falls half a second later.
	/// </summary>
	[Fact]
	public void ATurtleShipCastingASpellFiresItFromItsCannons()
	{
		Main main = StartLoggedIn();
		main.StartPredefinedMapAttack("outpostMap");
		RunFrames(10);
		EntityController ship = GameObjectFactory.CreateEntityByConfig(TagEnum.trade_turtle_boat, main.pm);
		ship.ForcePosition(new Vector3(-20f, 20f, 0f));
		main.AddToSimulation(ship);
		EntityController townHall = main.GetObjectsInSimulation().Single(e => e.entityId == TagEnum.town_hall);
		Assert.True(SpellMgr.instance.CastSpell(TagEnum.artillery, Vector3.zero, ship, false));
		Assert.False(townHall.IsDead());
		RunFrames(20);
		Assert.True(townHall.IsDead());
	}
}
