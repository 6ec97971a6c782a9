/*
 * Each test boots the dev map with StartGame, then finds entities with One or builds new ones with
 * Add and drives time with RunFrames or Ticks, which turns game steps into engine frames. The
 * checks are then made on the world grid, the player's stats, window labels and the simulation's
 * object list. The base classes reset the engine and the game's statics before every test, so no
 * test sees another's entities or gold. The shared engine collection keeps these tests from
 * running in parallel with others that use the same static engine.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 16-27: the dev map's entities (and new ones made by GameObjectFactory and added with
/// Main.AddToSimulation) at work as the frames tick.
/// </summary>
[Collection("engine")]
public class EntityJobsTests : GameTestBase
{
	/// <summary>
	/// First throws when no entity has the id, so a missing entity fails the test here rather than
	/// at a later null.
	/// </summary>
	private static EntityController One(Main main, TagEnum id)
	{
		return main.GetObjectsInSimulation().First(e => e.entityId == id);
	}

	/// <summary>
	/// Builds the entity from its config for the home player, places it, adds it, and lets one game
	/// step pass so it is already on the grid and in the lists when Add returns, as the first
	/// test's checks right after Add rely on.
	/// </summary>
	private static EntityController Add(Main main, TagEnum id, float x, float y)
	{
		EntityController ec = GameObjectFactory.CreateEntityByConfig(id, main.pm);
		ec.SetLevel(1);
		ec.ForcePosition(new Vector3(x, y, 0f));
		main.AddToSimulation(ec);
		Ticks(1);
		return ec;
	}

	/// <summary>
	/// The game's fixed step is 0.13 s, about four frames.
	/// </summary>
	private static void Ticks(int count)
	{
		// At 30 frames a second one 0.13 s step spans 3.9 frames, so 4 frames cover it and the
		// extra frame absorbs rounding; Ticks(3) runs 13 frames, 0.433 s, past the 0.39 s of three
		// steps.
		RunFrames(count * 4 + 1);
	}

	/// <summary>
	/// FirstOrDefault gives null when the entity offers no such action, which the trap test uses to
	/// see that the fill action has gone.
	/// </summary>
	private static ActionIconData Icon(EntityController ec, string id)
	{
		List<ActionIconData> icons = new List<ActionIconData>();
		ec.FillActionIconDataList(icons);
		return icons.FirstOrDefault(i => i.id == id);
	}

	private static bool PickShown(EntityController ec)
	{
		// activeSelf reads only the child's own flag; a missing GuitarPick child counts as not
		// shown.
		Transform pick = ec.transform.Find("GuitarPick");
		return pick != null && pick.gameObject.activeSelf;
	}

	private static int Gold(Main main)
	{
		return main.pm.GetTotalStat(TagEnum.GOLD);
	}

	[Fact]
	public void WorldGridTracksFootprintsAndMovingUnits()
	{
		Main main = StartGame();
		World world = main.GetWorld();
		EntityController vault = One(main, TagEnum.vault);
		int sx, ex, sy, ey;
		// The vault's footprint spans cells 31 to 33 on x and 23 to 25 on y, three cells each way
		// around its centre cell 32,24.
		world.GetEntityExtents(vault, out sx, out ex, out sy, out ey);
		Assert.Equal(new[] { 31, 33, 23, 25 }, new[] { sx, ex, sy, ey });
		Assert.Same(vault, world.GetBuildingAt(32, 24));
		Assert.True(world.HasCode(32, 24, World.GridCode.Building) && world.HasCode(31, 24, World.GridCode.PartialNegX));
		// Cell 30 lies one cell west of the footprint and is in the no-troop ring, cell 29 is not,
		// so the ring is one cell deep on that side.
		Assert.True(world.IsNoTroopZone(30, 24) && !world.IsNoTroopZone(29, 24));

		// World position 6,-8 falls in grid cell 38,24, as the next check shows.
		EntityController ninja = Add(main, TagEnum.event_ninja, 6f, -8f);
		Assert.Contains(ninja, world.GetAllUnits(38, 24));
		// Radius 3 around cell 35,24 with NULL as the type reaches both the ninja and the vault;
		// the using block disposes the pooled list. Both sides are sorted by battleId because the
		// order of the result is not part of the check.
		using (ReleasableList<EntityController> near = world.GetAllInAreaOfType(35, 24, 3, TagEnum.NULL))
		{
			Assert.Equal(new[] { ninja, vault }.OrderBy(e => e.battleId), near.List.OrderBy(e => e.battleId));
		}
		// The air trap's effect at 6,-5 codes cell 38,26 as an AoE zone but leaves 38,25 clear.
		EntityController fx = Add(main, TagEnum.Trap_Air_1_FX, 6f, -5f);
		Assert.True(world.HasCode(38, 26, World.GridCode.AoeZone) && !world.HasCode(38, 25, World.GridCode.AoeZone));
		ninja.SetTargetLocation(new Vector3(6f, -2f, 0f));
		// After 60 frames the ninja, walking north, stands in cell 38,27 inside the effect, is
		// listed as one of its receivers and has taken damage.
		RunFrames(60);
		Assert.Contains(ninja, world.GetAllUnits(38, 27));
		Assert.Contains(ninja, main.aoeManager.GetReceivers(fx));
		Assert.True(ninja.GetHealth() < ninja.GetMaxHealth());
		// 90 more frames bring it exactly onto its target; its old cell drops it, cell 38,30 holds
		// it, and having left the zone it is no longer a receiver.
		RunFrames(90);
		Assert.Equal(new Vector3(6f, -2f, 0f), ninja.isobody.position);
		Assert.DoesNotContain(ninja, world.GetAllUnits(38, 24));
		Assert.Contains(ninja, world.GetAllUnits(38, 30));
		Assert.Empty(main.aoeManager.GetReceivers(fx));

		// Removal clears both the building code and the no-troop ring the vault laid down.
		main.RemoveFromSimulation(vault);
		Assert.Null(world.GetBuildingAt(32, 24));
		Assert.False(world.HasCode(32, 24, World.GridCode.Building) || world.IsNoTroopZone(30, 24));
	}

	[Fact]
	public void VaultWindowWithdrawsDepositsAndPaysInterestOnlyAfterTheWithdrawalTime()
	{
		Main main = StartGame();
		EntityController vault = One(main, TagEnum.vault);
		Ticks(1);
		Assert.True(PickShown(vault));
		// The vault's action icon opens its window; the test then works the window's buttons
		// through their click listeners.
		Icon(vault, "action_vault").action();
		VaultWinController win = Object.FindObjectOfType<VaultWinController>();
		Assert.Equal("1,000[gold]", win.storedLabel.text);
		Assert.False(win.depositGoldButton.activeSelf);
		UIEventListener.Get(win.withdrawButton).OnClick();
		// The dev map's 1,000 stored gold goes to the player: 6,000 on hand plus 1,000 gives
		// 7,000.
		Assert.Equal(7000, Gold(main));
		Assert.Equal("The vault is empty.", win.storedLabel.text);
		Assert.False(win.depositOilButton.activeSelf);

		main.pm.SimAdd(TagEnum.TECH_VAULT_INTEREST, 10);
		// Depositing takes 5,000 of the 7,000, leaving 2,000, and the window shows 5,000 stored.
		UIEventListener.Get(win.depositGoldButton).OnClick();
		Ticks(1);
		Assert.Equal(2000, Gold(main));
		Assert.Equal("5,000[gold]", win.storedLabel.text);
		// While the deposit is locked the food deposit and withdraw buttons are hidden and the
		// vault shows no pick.
		Assert.False(win.depositFoodButton.activeSelf || win.withdrawButton.activeSelf || PickShown(vault));

		// Warping 3,601 s moves past the hour and brings the pick back.
		main.TimeWarp(3601);
		Ticks(1);
		Assert.True(PickShown(vault));
		vault.DoDoubleTapAction();
		// The 10% interest added above turns 5,000 into 5,500.
		Assert.Equal("5,500[gold]", win.storedLabel.text);
		Assert.Equal("Interest: 10%", win.interestLabel.text);
		List<InfoBarData> info = new List<InfoBarData>();
		// A fresh vault built from this one's save object reports the same 5,500, so the
		// interest-bearing amount is carried in the save data.
		GameObjectFactory.CreateEntityByConfig(TagEnum.vault, main.pm, vault.GetSaveObject()).FillInfoBarDataList(info);
		Assert.EndsWith("5,500[gold]", info[0].title);
		UIEventListener.Get(win.withdrawButton).OnClick();
		// Withdrawing adds the 5,500 to the 2,000 on hand, giving 7,500.
		Assert.Equal(7500, Gold(main));
		Assert.Equal("The vault is empty.", win.storedLabel.text);
	}

	[Fact]
	public void TrapFillIsPaidAtHomeAndChargedInBattle()
	{
		Main main = StartGame();
		EntityController trap = One(main, TagEnum.trap);
		ActivationHelper ah = trap.GetActivationHelper();
		Ticks(1);
		Assert.True(PickShown(trap));
		ActionIconData fill = Icon(trap, "action_boost");
		Assert.Equal(100f, fill.cost);
		fill.action();
		// The fill costs 100 gold: 6,000 becomes 5,900 and the fill level reaches 100.
		Assert.Equal(5900, Gold(main));
		Assert.Equal(100, ah.GetFillLevel());
		// The spend event may still be queued or already dispatched, so both lists are searched
		// and the latest one is taken.
		Analytics.Entry spend = Analytics.queue.Concat(Analytics.dispatched).Last(e => e.name == "spend");
		Assert.Equal(100, spend.fields["amount"]);
		// A full trap no longer shows its pick or offers the fill action.
		Ticks(1);
		Assert.False(PickShown(trap));
		Assert.Null(Icon(trap, "action_boost"));

		// A battle use empties only the battle fill; the home fill stays at 100 and the trap is
		// not boosted.
		ah.ChargeBattleUse();
		Assert.Equal(0, ah.GetBattleFill());
		Assert.Equal(100, ah.GetFillLevel());
		Assert.False(trap.IsBoosted());
	}

	[Fact]
	public void TrapFillShortOfGoldBuysTheRestWithGems()
	{
		Main main = StartGame();
		EntityController trap = One(main, TagEnum.trap);
		// Leaves 50 gold, 50 short of the 100 fill, and 4 gems, one short of the 5 the prompt asks
		// for.
		main.pm.SimSubtract(TagEnum.GOLD, 5950);
		main.pm.SimSubtract(TagEnum.GEMS, 496);
		main.pm.SimAdd(TagEnum.PAID_JP_GEMS, 3);
		Icon(trap, "action_boost").action();
		PopupWinController popup = WinMgr.GetInstance().GetOpenPopup();
		Assert.Equal("Buy the missing 50[gold] for 5[gems]?", popup.bodyLabel.text);
		// OK with 4 gems fails, and the same popup shows the shortfall message.
		UIEventListener.Get(popup.okButton).OnClick();
		Assert.Equal("You do not have enough gems.", popup.bodyLabel.text);
		// Back to 500 gems; Cancel must then change nothing: gold 50, gems 500, fill 0.
		main.pm.SimAdd(TagEnum.GEMS, 496);
		Icon(trap, "action_boost").action();
		UIEventListener.Get(popup.cancelButton).OnClick();
		Assert.True(Gold(main) == 50 && main.pm.GetTotalStat(TagEnum.GEMS) == 500 && trap.GetActivationHelper().GetFillLevel() == 0);
		Icon(trap, "action_boost").action();
		// OK spends the 50 gold on hand plus 5 gems for the missing 50, leaving 0 gold, 495 gems
		// and a full trap.
		UIEventListener.Get(popup.okButton).OnClick();
		Assert.True(Gold(main) == 0 && main.pm.GetTotalStat(TagEnum.GEMS) == 495 && trap.GetActivationHelper().GetFillLevel() == 100);
		Assert.Equal(30, main.pm.GetTotalStat(TagEnum.PAID_GOLD));
	}

	[Fact]
	public void FallenFarmSpawnsItsPartisansOnePerTick()
	{
		Main main = StartGame();
		// The farm is destroyed while the game is in single-player attack state.
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		EntityController farm = One(main, TagEnum.food_mine);
		farm.TakeDamage(farm.GetMaxHealth());
		Assert.True(farm.IsDead());
		// Four steps after the farm falls exactly two defender soldiers stand within one unit of
		// it.
		Ticks(4);
		List<EntityController> partisans = main.GetObjectsInSimulation().Where(e => e.entityId == TagEnum.defender_soldier).ToList();
		Assert.Equal(2, partisans.Count);
		Assert.All(partisans, p => Assert.True(p.HasTag(TagEnum.defender) && (p.isobody.position - farm.isobody.position).magnitude < 1f));
	}

	[Fact]
	public void TappingAReadyNinjaCampCollectsItsTroops()
	{
		Main main = StartGame();
		EntityController camp = One(main, TagEnum.event_ninja_camp);
		EntityController barracks = One(main, TagEnum.barracks);
		Ticks(1);
		Assert.True(PickShown(camp));
		// Selecting the ready camp hands its troops to the barracks, which then counts 5.
		main.inputHandler.DoSelect(camp, false);
		Assert.Equal(5, barracks.GetTroopCount());
		RunFrames(1);
		Overlay overlay = camp.GetOverlayComponent();
		// One frame later the overlay's progress bar is up and near zero, the start of the
		// cooldown.
		Assert.True(overlay.progressBarActive && overlay.progressBarValue < 0.01f);
		Ticks(1);
		// A step later two ninjas are in the simulation and the pick is gone.
		Assert.Equal(2, main.GetObjectsInSimulation().Count(e => e.entityId == TagEnum.event_ninja));
		Assert.False(PickShown(camp));
		main.inputHandler.DoUnselect(false);
		Assert.False(overlay.progressBarActive);
		// The cooldown's start reads back the same on a device with another decimal separator.
		SaveAndLoadAcrossDecimalSeparators(camp.GetSaveObject, camp.LoadObject);
		// An hour's warp ends the cooldown, the pick returns and the info bar tells how ninjas
		// join.
		main.TimeWarp(3600);
		Ticks(1);
		Assert.True(PickShown(camp));
		List<InfoBarData> info = new List<InfoBarData>();
		camp.FillInfoBarDataList(info);
		Assert.Equal("Ninjas join your army when the camp is ready.", info[0].subtitle);
	}

	[Fact]
	public void TappingANinjaCampWithNoRoomOnlySaysSo()
	{
		Main main = StartGame();
		EntityController barracks = One(main, TagEnum.barracks);
		// With the first troop slot at 19 the camp's 2 troops do not fit, so the count stays 19
		// and only the log line appears.
		barracks.GetTroops()[0].numTroops = 19;
		Ticks(1);
		main.inputHandler.DoSelect(One(main, TagEnum.event_ninja_camp), false);
		Assert.Equal(19, barracks.GetTroopCount());
		Assert.Contains(LogLines(), l => l.Contains("Not enough room in your barracks for 2 troops."));
	}

	[Fact]
	public void TurtleShipFadesOutOnceAdmiralYiIsGone()
	{
		Main main = StartGame();
		EntityController homeShip = One(main, TagEnum.trade_turtle_boat);
		// At home the turtle ship on the map is not displayed.
		Assert.False(homeShip.display.visible);
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		EntityController admiral = Add(main, TagEnum.event_admiral_yi, 10f, 10f);
		EntityController ship = Add(main, TagEnum.trade_turtle_boat, -20f, 14f);
		// During the attack with the admiral present the added ship stays in the simulation and
		// the home one is gone from it.
		RunFrames(90);
		Assert.Contains(ship, main.GetObjectsInSimulation());
		Assert.DoesNotContain(homeShip, main.GetObjectsInSimulation());
		admiral.TakeDamage(admiral.GetMaxHealth());
		// 50 frames after the admiral dies the ship has left the simulation.
		RunFrames(50);
		Assert.DoesNotContain(ship, main.GetObjectsInSimulation());
	}

	[Fact]
	public void ParatrooperFallsToTheGroundAndGoesIdle()
	{
		Main main = StartGame();
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		EntityController para = Add(main, TagEnum.paratrooper, 10f, 10f);
		para.SwitchToDefense();
		// The drop starts off the ground (z below -3) in the jump state; 60 frames later it stands
		// at z 0 and idles.
		Assert.True(para.isobody.position.z < -3f);
		Assert.Equal("jump", para.display.state);
		RunFrames(60);
		Assert.Equal(new Vector3(10f, 10f, 0f), para.isobody.position);
		Assert.Equal("idle", para.display.state);
	}

	[Fact]
	public void NextButtonCyclesThroughTheGoldMines()
	{
		Main main = StartGame();
		List<EntityController> mines = main.GetObjectsInSimulation().Where(e => e.entityId == TagEnum.GoldMine).ToList();
		Icon(mines[0], "action_next").action();
		Assert.Same(mines[1], main.inputHandler.GetSelected());
		// Next on the second mine returns to the first, so the cycle covers the dev map's two
		// mines.
		Icon(mines[1], "action_next").action();
		Assert.Same(mines[0], main.inputHandler.GetSelected());
	}

	[Fact]
	public void NoTroopZoneEntityAppliesItsZoneAndZonesStack()
	{
		Main main = StartGame();
		World world = main.GetWorld();
		// The existing rings reach cells 43,19 and 48,24 but not 49,22.
		Assert.True(world.IsNoTroopZone(43, 19) && world.IsNoTroopZone(48, 24) && !world.IsNoTroopZone(49, 22));
		EntityController house = Add(main, TagEnum.house, 17f, -10f);
		Assert.True(world.IsNoTroopZone(50, 22));
		// Cell 47,21 stays in a zone after the house goes because another ring still covers it,
		// while 49,21, covered only by the house, is cleared.
		main.RemoveFromSimulation(house);
		Assert.True(world.IsNoTroopZone(47, 21));
		Assert.False(world.IsNoTroopZone(49, 21));

		// A caravan gets no no-troop ring, so its removal leaves its neighbour's ring alone.
		EntityController caravan = Add(main, TagEnum.caravan, 4f, -8f);
		Assert.False(world.IsNoTroopZone(37, 24));
		main.RemoveFromSimulation(caravan);
		Assert.True(world.IsNoTroopZone(34, 24));

		// A weight above 1 on free cells codes them as a zone too.
		world.ProcessTroopZones(caravan, Vector3.one, true, 2);
		// Cell 36,24 is then coded as a no-troop zone.
		Assert.True(world.HasCode(36, 24, World.GridCode.NoTroopZone));
	}

	/// <summary>
	/// Three ninjas dropped west of the outpost's town hall (4 wide) walk to the spots the spreader
	/// hands out: apart, at its edge plus their range of 1, on the side they came from.
	/// </summary>
	[Fact]
	public void AttackersTakeTheirSpotsAroundTheTargetFromTheSpreader()
	{
		Main main = StartGame();
		// Three steps let the outpost map load before the troops are queued.
		main.StartPredefinedMapAttack("outpostMap");
		Ticks(3);
		for (int i = 0; i < 3; i++)
		{
			main.QueueTroopRequest(new TroopRequest { model = new TroopModel(TagEnum.event_ninja, 1, TagEnum.DEFAULT, 1, 0, -1), position = new Vector3(-10f, 0f, 0f) });
		}
		// 45 steps give the three ninjas time to walk to their spots.
		Ticks(45);
		List<EntityController> ninjas = main.GetObjectsInSimulation().Where(e => e.entityId == TagEnum.event_ninja).ToList();
		List<Vector2> spots = ninjas.Select(e => (Vector2)e.isobody.position).ToList();
		Assert.Equal(3, spots.Distinct().Count());
		foreach (Vector2 spot in spots)
		{
			// The hall is 4 wide, so its half width 2 plus range 1 gives the nearest spot, 3; half
			// its diagonal, 2 × 1.415 ≈ 2.83, plus range 1 gives the farthest, about 3.83.
			Assert.InRange(spot.magnitude, 3f, 1f + 2f * 1.415f);
			// An angle within 0.3 rad of π puts each spot on the west side, where the troops were
			// dropped at -10,0.
			Assert.InRange(Mathf.Abs(Mathf.Atan2(spot.y, spot.x)), Mathf.PI - 0.3f, Mathf.PI);
		}
		// Once the hall falls the living take spots at the house; a killed one stays where it fell.
		ninjas[0].TakeDamage(ninjas[0].GetMaxHealth());
		// Damage far above its health destroys the hall, and 10 steps later the living ninjas are
		// east of every earlier spot while the dead one has not moved.
		One(main, TagEnum.town_hall).TakeDamage(1e6f);
		Ticks(10);
		Assert.Equal(spots[0], (Vector2)ninjas[0].isobody.position);
		Assert.All(ninjas.Skip(1), n => Assert.True(n.isobody.position.x > spots.Max(s => s.x)));

		// A ranged attacker already in range near a diagonal keeps to its side of the target.
		TroopConfig.GetLevelConfig(TagEnum.event_ninja, 1).meleeRange = false;
		EntityController house = One(main, TagEnum.house);
		Vector2 center = house.GetAttackBounds().center;
		// 136° lies just past the 135° diagonal, so the ninja stands half a unit outside the
		// house's attack bounds to the upper left.
		float angle = 136f * Mathf.PI / 180f;
		Vector2 side = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		ninjas[1].ForcePosition(center + side * (house.GetAttackBounds().extents.x + 0.5f));
		for (int i = 0; i < 11; i++)
		{
			// Eleven requests all return spots whose dot product with that direction is positive,
			// on the ninja's own side of the house.
			Vector2 spot = TroopSpreader.RequestPosition(ninjas[1], house, ninjas[1].isobody.position, 3f) - center;
			Assert.True(spot.x * side.x + spot.y * side.y > 0f);
		}
	}

	[Fact]
	public void OffScreenMarkersShowOnlyAtPeacefulHome()
	{
		Main main = StartGame();
		Ticks(1);
		// Markers exist for the vault but none for the tilesetter or the turtle ship.
		List<TagEnum> marked = Object.FindObjectsOfType<OffScreenNotifController>().Select(n => n.GetTarget().GetComponent<EntityController>().entityId).ToList();
		Assert.Contains(TagEnum.vault, marked);
		Assert.DoesNotContain(TagEnum.tilesetter, marked);
		Assert.DoesNotContain(TagEnum.trade_turtle_boat, marked);
		OffScreenNotifController marker = Object.FindObjectsOfType<OffScreenNotifController>().First(n => n.GetTarget() == One(main, TagEnum.vault).gameObject);
		Util.LookAt(One(main, TagEnum.vault));
		CameraHelper.OrthographicSize = 10f;
		RunFrames(1);
		// With the camera on the vault at size 10 the vault is on screen, so its marker hides its
		// icon.
		Assert.False(marker.icon.activeSelf);
		Camera.main.transform.position += new Vector3(20f, 10f, 0f);
		RunFrames(1);
		// Moving the camera 20 right and 10 up leaves the vault off screen below and to the left,
		// where the marker shows at the expected local position.
		Assert.True(marker.icon.activeSelf && (marker.transform.localPosition - new Vector3(-640f, -320f, 0f)).magnitude < 0.01f);
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		Ticks(1);
		// Attack state removes every marker; going home restores the same count, and removing the
		// vault leaves one fewer.
		Assert.Empty(Object.FindObjectsOfType<OffScreenNotifController>());
		main.SetCurrentPlayState(Main.GamePlayState.Home);
		Ticks(1);
		Assert.Equal(marked.Count, Object.FindObjectsOfType<OffScreenNotifController>().Length);
		main.RemoveFromSimulation(One(main, TagEnum.vault));
		Ticks(1);
		Assert.Equal(marked.Count - 1, Object.FindObjectsOfType<OffScreenNotifController>().Length);
		// A reset hands every marker back to the pool.
		OffScreenNotifMgr.Instance.Reset();
		Assert.Empty(Object.FindObjectsOfType<OffScreenNotifController>());
	}

	[Fact]
	public void ParticlesTweenHandlesAndUpdateDelegatesOnRealObjects()
	{
		StartGame();
		// The finish callback, the destroyed particle (a destroyed Unity object compares equal to
		// null) and the counted fixed updates show all three run on real engine frames.
		GameObject particle = ParticleEffectsMgr.instance.Play(TagEnum.groundExplosion, Vector3.zero, 0);
		bool finished = false;
		particle.GetComponent<ParticleInfo>().onFinish = () => finished = true;
		int fixedTicks = 0;
		UpdateDelegate.FixedUpdated += dt => fixedTicks++;
		RunFrames(40);
		Assert.True(finished && particle == null && fixedTicks >= 8);

		GameObject parent = new GameObject("parent");
		// The parent sits at y 5, so setting y to 7 must place the child at world y 7 rather than
		// at local 7.
		parent.transform.position = new Vector3(0f, 5f, 0f);
		GameObject child = new GameObject("child");
		child.transform.parent = parent.transform;
		TweenHandles handles = child.AddComponent<TweenHandles>();
		child.AddComponent<tk2dSprite>();
		handles.alpha = 0.25f;
		handles.y = 7f;
		Assert.Equal(0.25f, handles.alpha);
		Assert.Equal(7f, child.transform.position.y);
		Assert.Equal(7f, handles.y);
	}
}
