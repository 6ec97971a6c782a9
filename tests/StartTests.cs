using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests : EngineTestBase
{
	[Fact]
	public void DesktopStartPopulatesTheWorldAndTicksTheMapsEntities()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid());
		Main main = Program.BuildScene();
		while (!main.IsSimulationRunning() && Time.time < 60f)
		{
			Engine.RunFrame(1f / 30f);
		}
		Assert.True(main.IsSimulationRunning());
		Assert.True(GlobalVars.isWorldFinishedPopulating);

		int ticksAtStart = main.GetFixedUpdateCount();
		for (int i = 0; i < 60; i++)
		{
			Engine.RunFrame(1f / 30f);
		}
		Assert.True(main.GetFixedUpdateCount() > ticksAtStart);

		List<string> ids = main.GetObjectsInSimulation().Select(ec => Tag.GetStringFromTag(ec.entityId)).ToList();
		Assert.Equal(12, ids.Count);
		Assert.Contains("town_hall", ids);
		Assert.Contains("vault", ids);
		Assert.Contains("event_ninja_camp", ids);
		Assert.Equal(Main.GamePlayState.Home, main.State);
	}
}
