/*
 * Runs the desktop start with auto_login in the local profile: it logs in at the in-process server
 * until the signature check refuses, then checks the logged-in state, the refusal popup and the
 * emptied simulation.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ServerPathTests : GameTestBase
{
	[Fact]
	public void AutoLoginLogsInAtTheServerAndStopsAtTheSignatureCheck()
	{
		// The profile file is written before BuildScene, so the start reads auto_login from it.
		File.WriteAllText(IOUtil.GetLocalFilePath("default.json", "Profiles"), "{\"auto_login\":\"true\"}");
		Main main = Program.BuildScene();
		// Waits up to 60 s of game time for the first popup, then 300 frames, 10 s, for the rest
		// to settle.
		while (WinMgr.GetInstance().GetOpenPopup() == null && Time.time < 60f)
		{
			RunFrames(1);
		}
		RunFrames(300);

		// Assert.Single fails unless the login made exactly one user, and that user carries this
		// device's id.
		InProcessGameServer.User user = Assert.Single(InProcessGameServer.instance.users.Values);
		Assert.Equal(main.GetDeviceId(), user.deviceId);
		Assert.Equal(user.id, main.GetUserId());
		Assert.True(main.initConfigsComplete);
		Assert.NotNull(Main.gameConfig);
		Assert.True(main.initPlayerComplete);
		Assert.Equal(user.id, main.pm.id.id);

		PopupWinController popup = WinMgr.GetInstance().GetOpenPopup();
		Assert.Equal(main.miscMessagesMgr.GetWithLoc("error_oos_title"), popup.titleLabel.text);
		Assert.StartsWith(main.miscMessagesMgr.GetWithLoc("error_oos") + "\n", popup.bodyLabel.text);
		Assert.True(GlobalVars.inPersistenceError);
		Assert.False(main.IsSimulationRunning());
		Assert.False(GlobalVars.isWorldFinishedPopulating);
		Assert.Empty(main.GetObjectsInSimulation());
		// StopEverything gives the screen back its sleep setting, which Awake turned off.
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
	}
}
