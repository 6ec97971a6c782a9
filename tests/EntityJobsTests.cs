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
	private static EntityController One(Main main, TagEnum id)
	{
		return main.GetObjectsInSimulation().First(e => e.entityId == id);
	}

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
		RunFrames(count * 4 + 1);
	}

	private static ActionIconData Icon(EntityController ec, string id)
	{
		List<ActionIconData> icons = new List<ActionIconData>();
		ec.FillActionIconDataList(icons);
		return icons.FirstOrDefault(i => i.id == id);
	}

	private static bool PickShown(EntityController ec)
	{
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
		world.GetEntityExtents(vault, out sx, out ex, out sy, out ey);
		Assert.Equal(new[] { 31, 33, 23, 25 }, new[] { sx, ex, sy, ey });
		Assert.Same(vault, world.GetBuildingAt(32, 24));
		Assert.True(world.HasCode(32, 24, World.GridCode.Building) && world.HasCode(31, 24, World.GridCode.PartialNegX));
		Assert.True(world.IsNoTroopZone(30, 24) && !world.IsNoTroopZone(29, 24));

		EntityController ninja = Add(main, TagEnum.event_ninja, 6f, -8f);
		Assert.Contains(ninja, world.GetAllUnits(38, 24));
		using (ReleasableList<EntityController> near = world.GetAllInAreaOfType(35, 24, 3, TagEnum.NULL))
		{
			Assert.Equal(new[] { ninja, vault }.OrderBy(e => e.battleId), near.List.OrderBy(e => e.battleId));
		}
		EntityController fx = Add(main, TagEnum.Trap_Air_1_FX, 6f, -5f);
		Assert.True(world.HasCode(38, 26, World.GridCode.AoeZone) && !world.HasCode(38, 25, World.GridCode.AoeZone));
		ninja.SetTargetLocation(new Vector3(6f, -2f, 0f));
		RunFrames(60);
		Assert.Contains(ninja, world.GetAllUnits(38, 27));
		Assert.Contains(ninja, main.aoeManager.GetReceivers(fx));
		Assert.True(ninja.GetHealth() < ninja.GetMaxHealth());
		RunFrames(90);
		Assert.Equal(new Vector3(6f, -2f, 0f), ninja.isobody.position);
		Assert.DoesNotContain(ninja, world.GetAllUnits(38, 24));
		Assert.Contains(ninja, world.GetAllUnits(38, 30));
		Assert.Empty(main.aoeManager.GetReceivers(fx));

		main.RemoveFromSimulation(vault);
		Assert.Null(world.GetBuildingAt(32, 24));
		Assert.False(world.HasCode(32, 24, World.GridCode.Building) || world.IsNoTroopZone(30, 24));
	}

	[Fact]
	public void VaultPaysInterestOnlyAfterTheWithdrawalTime()
	{
		Main main = StartGame();
		EntityController vault = One(main, TagEnum.vault);
		VaultHelper vh = vault.GetVaultHelper();
		Ticks(1);
		Assert.True(vh.CanHarvest() && PickShown(vault));
		vh.Withdraw();
		Assert.Equal(7000, Gold(main));

		vh.Deposit(TagEnum.GOLD, 2000);
		main.pm.SimAdd(TagEnum.TECH_VAULT_INTEREST, 10);
		Ticks(1);
		Assert.Equal(5000, Gold(main));
		Assert.Equal(2000, vh.GetAmountAfterInterest());
		Assert.False(vh.CanHarvest() || PickShown(vault));

		main.TimeWarp(3601);
		Ticks(1);
		Assert.Equal(2200, vh.GetAmountAfterInterest());
		Assert.True(vh.CanHarvest() && PickShown(vault));
		EntityController copy = GameObjectFactory.CreateEntityByConfig(TagEnum.vault, main.pm, vault.GetSaveObject());
		Assert.Equal(2200, copy.GetVaultHelper().GetStoredAmount(TagEnum.GOLD));
		vh.Withdraw();
		Assert.Equal(7200, Gold(main));
		Assert.Equal(TagEnum.NULL, vh.GetStoredKey());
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
		Assert.Equal(5900, Gold(main));
		Assert.Equal(100, ah.GetFillLevel());
		Analytics.Entry spend = Analytics.queue.Concat(Analytics.dispatched).Last(e => e.name == "spend");
		Assert.Equal(100, spend.fields["amount"]);
		Ticks(1);
		Assert.False(PickShown(trap));
		Assert.Null(Icon(trap, "action_boost"));

		ah.ChargeBattleUse();
		Assert.Equal(0, ah.GetBattleFill());
		Assert.Equal(100, ah.GetFillLevel());
		Assert.False(trap.IsBoosted());
	}

	[Fact]
	public void TrapFillIsRefusedWhenGoldIsShort()
	{
		Main main = StartGame();
		EntityController trap = One(main, TagEnum.trap);
		main.pm.SimSubtract(TagEnum.GOLD, 5950);
		Icon(trap, "action_boost").action();
		Assert.Equal(50, Gold(main));
		Assert.Equal(0, trap.GetActivationHelper().GetFillLevel());
	}

	[Fact]
	public void FallenFarmSpawnsItsPartisansOnePerTick()
	{
		Main main = StartGame();
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		EntityController farm = One(main, TagEnum.food_mine);
		farm.TakeDamage(farm.GetMaxHealth());
		Assert.True(farm.IsDead());
		Ticks(4);
		List<EntityController> partisans = main.GetObjectsInSimulation().Where(e => e.entityId == TagEnum.defender_soldier).ToList();
		Assert.Equal(2, partisans.Count);
		Assert.All(partisans, p => Assert.True(p.HasTag(TagEnum.defender) && (p.isobody.position - farm.isobody.position).magnitude < 1f));
	}

	[Fact]
	public void NinjaCampGrantsTroopsWhenOffCooldownAndThereIsRoom()
	{
		Main main = StartGame();
		EntityController camp = One(main, TagEnum.event_ninja_camp);
		EntityController barracks = One(main, TagEnum.barracks);
		NinjaCampHelper nh = camp.GetNinjaCampHelper();
		Ticks(1);
		Assert.True(nh.CanHarvest());
		nh.CollectHireTroop();
		Assert.Equal(5, barracks.GetTroopCount());
		Ticks(1);
		Assert.Equal(2, main.GetObjectsInSimulation().Count(e => e.entityId == TagEnum.event_ninja));
		Assert.False(nh.CanHarvest());
		main.inputHandler.DoSelect(camp, false);
		RunFrames(1);
		Overlay overlay = camp.GetOverlayComponent();
		Assert.True(overlay.progressBarActive && overlay.progressBarValue < 0.01f);
		main.inputHandler.DoUnselect(false);
		Assert.False(overlay.progressBarActive);
		main.TimeWarp(3600);
		Ticks(1);
		Assert.True(nh.CanHarvest());
	}

	[Fact]
	public void TurtleShipFadesOutOnceAdmiralYiIsGone()
	{
		Main main = StartGame();
		EntityController homeShip = One(main, TagEnum.trade_turtle_boat);
		Assert.False(homeShip.display.visible);
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		EntityController admiral = Add(main, TagEnum.event_admiral_yi, 10f, 10f);
		EntityController ship = Add(main, TagEnum.trade_turtle_boat, -20f, 14f);
		RunFrames(90);
		Assert.Contains(ship, main.GetObjectsInSimulation());
		Assert.DoesNotContain(homeShip, main.GetObjectsInSimulation());
		admiral.TakeDamage(admiral.GetMaxHealth());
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
		Assert.True(para.GetParatrooperHelper().IsFalling() && para.isobody.position.z < -3f);
		Assert.Equal("jump", para.display.state);
		RunFrames(60);
		Assert.False(para.GetParatrooperHelper().IsFalling());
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
		Icon(mines[1], "action_next").action();
		Assert.Same(mines[0], main.inputHandler.GetSelected());
	}

	[Fact]
	public void NoTroopZoneEntityAppliesItsZoneAndZonesStack()
	{
		Main main = StartGame();
		World world = main.GetWorld();
		Assert.True(world.IsNoTroopZone(43, 19) && world.IsNoTroopZone(48, 24) && !world.IsNoTroopZone(49, 22));
		EntityController house = Add(main, TagEnum.house, 17f, -10f);
		Assert.True(world.IsNoTroopZone(50, 22));
		main.RemoveFromSimulation(house);
		Assert.True(world.IsNoTroopZone(47, 21));
		Assert.False(world.IsNoTroopZone(49, 21));

		// A caravan gets no no-troop ring, so its removal leaves its neighbour's ring alone.
		EntityController caravan = Add(main, TagEnum.caravan, 4f, -8f);
		Assert.False(world.IsNoTroopZone(37, 24));
		main.RemoveFromSimulation(caravan);
		Assert.True(world.IsNoTroopZone(34, 24));
	}

	[Fact]
	public void TroopSpreaderFansAttackersAroundTheTarget()
	{
		Main main = StartGame();
		EntityController vault = One(main, TagEnum.vault);
		EntityController ninja = Add(main, TagEnum.event_ninja, 6f, -8f);
		for (int i = 0; i < 3; i++)
		{
			Vector2 spot = TroopSpreader.RequestPosition(ninja, vault, ninja.isobody.position, 1f);
			Vector2 fromTarget = spot - new Vector2(0f, -8f);
			Assert.InRange(fromTarget.magnitude, 2.5f, 1f + 1.5f * 1.415f);
			Assert.InRange(Mathf.Abs(Mathf.Atan2(fromTarget.y, fromTarget.x)), 0f, 0.3f);
		}
		TroopSpreader.FreeTarget(vault);
		Vector2 left = TroopSpreader.RequestPositionAirHover(ninja, vault, ninja.isobody.position, 2f);
		Vector2 right = TroopSpreader.RequestPositionAirHover(ninja, vault, ninja.isobody.position, 2f);
		float step = Mathf.PI / 32f;
		Assert.Equal(new Vector2(0f, -8f) + 2f * new Vector2(Mathf.Cos(-step), Mathf.Sin(-step)), left);
		Assert.Equal(new Vector2(0f, -8f) + 2f * new Vector2(Mathf.Cos(2f * step), Mathf.Sin(2f * step)), right);
	}

	[Fact]
	public void OffScreenMarkersShowOnlyAtPeacefulHome()
	{
		Main main = StartGame();
		Ticks(1);
		List<TagEnum> marked = Object.FindObjectsOfType<OffScreenNotifController>().Select(n => n.GetTarget().GetComponent<EntityController>().entityId).ToList();
		Assert.Contains(TagEnum.vault, marked);
		Assert.DoesNotContain(TagEnum.tilesetter, marked);
		Assert.DoesNotContain(TagEnum.trade_turtle_boat, marked);
		main.SetCurrentPlayState(Main.GamePlayState.Attack_Single_Player);
		Ticks(1);
		Assert.Empty(Object.FindObjectsOfType<OffScreenNotifController>());
		main.SetCurrentPlayState(Main.GamePlayState.Home);
		Ticks(1);
		Assert.Equal(marked.Count, Object.FindObjectsOfType<OffScreenNotifController>().Length);
		main.RemoveFromSimulation(One(main, TagEnum.vault));
		Ticks(1);
		Assert.Equal(marked.Count - 1, Object.FindObjectsOfType<OffScreenNotifController>().Length);
	}

	[Fact]
	public void ParticlesTweenHandlesAndUpdateDelegatesOnRealObjects()
	{
		StartGame();
		GameObject particle = ParticleEffectsMgr.instance.Play(TagEnum.groundExplosion, Vector3.zero, 0);
		bool finished = false;
		particle.GetComponent<ParticleInfo>().onFinish = () => finished = true;
		int fixedTicks = 0;
		UpdateDelegate.FixedUpdated += dt => fixedTicks++;
		RunFrames(40);
		Assert.True(finished && particle == null && fixedTicks >= 8);

		GameObject parent = new GameObject("parent");
		parent.transform.position = new Vector3(0f, 5f, 0f);
		GameObject child = new GameObject("child");
		child.transform.parent = parent.transform;
		TweenHandles handles = child.AddComponent<TweenHandles>();
		child.AddComponent<tk2dSprite>();
		handles.alpha = 0.25f;
		handles.y = 7f;
		Assert.Equal(0.25f, handles.alpha);
		Assert.Equal(7f, child.transform.position.y);
		Assert.Equal(2f, handles.y);
	}
}
