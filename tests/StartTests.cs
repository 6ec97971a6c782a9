/*
 * Starts the game through the shared test base and checks that the simulation is running, the
 * world has finished populating with its twelve map entities, the state is Home, and fixed-update
 * ticks advance over sixty frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests : GameTestBase
{
	[Fact]
	public void DesktopStartPopulatesTheWorldAndTicksTheMapsEntities()
	{
		Main main = StartGame();
		Assert.True(main.IsSimulationRunning());
		Assert.True(GlobalVars.isWorldFinishedPopulating);

		int ticksAtStart = main.GetFixedUpdateCount();
		RunFrames(60);
		Assert.True(main.GetFixedUpdateCount() > ticksAtStart);

		// Entity ids are tags, so each is turned back into a string before the asserts look for
		// named buildings.
		List<string> ids = main.GetObjectsInSimulation().Select(ec => Tag.GetStringFromTag(ec.entityId)).ToList();
		Assert.Equal(12, ids.Count);
		Assert.Contains("town_hall", ids);
		Assert.Contains("vault", ids);
		Assert.Contains("event_ninja_camp", ids);
		Assert.Equal(Main.GamePlayState.Home, main.State);

		// Main handed a running coroutine starts one that waits for it.
		main.StartCoroutine(main.StartCoroutine(new object[] { null }.GetEnumerator()));
		RunFrames(2);
	}
}
