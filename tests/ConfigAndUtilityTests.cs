using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Prime31;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ConfigAndUtilityTests : GameTestBase
{
	/// <summary>
	/// Invokes an instance method by name, public or not, so tests can reach private steps such as
	/// InitAssets. For an unknown name GetMethod returns null and the call throws
	/// NullReferenceException; an overloaded name makes GetMethod throw AmbiguousMatchException.
	/// </summary>
	private static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
	}

	/// <summary>
	/// Parses inline XML with System.Xml, loads it into the game's BXmlDocument and returns the
	/// root, so config types such as BundleConfig can be built from short snippets; malformed text
	/// throws XmlException in LoadXml.
	/// </summary>
	private static BXmlNode Xml(string xml)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(xml);
		BXmlDocument config = new BXmlDocument();
		config.Load(document);
		return config.Root;
	}

	[Fact]
	public void StartLoadsConfigAndLocalisationThenSplashesAndTilesetsSwitch()
	{
		Main main = StartGame();
		Assert.True(main.initConfigsComplete && main.initLocComplete);
		Assert.NotNull(EntityConfig.Get(TagEnum.starter_house));
		Assert.Equal("Max", LocMgr.instance.Get("hud_max"));

		main.PlaySplashFromSoft();
		Assert.True(main.blackout.activeSelf);
		RunFrames(200);
		Assert.False(main.blackout.activeSelf);

		// Three switches over two names leave two children, so a tileset that was already built is
		// reused rather than built again, and only the current one stays active.
		main.ChangeTileset("default");
		main.ChangeTileset("desert");
		main.ChangeTileset("default");
		Assert.Equal(2, main.tilesets.transform.childCount);
		Assert.True(main.tilesets.transform.Find("default").gameObject.activeSelf);
		GameObject desert = main.tilesets.transform.Find("desert").gameObject;
		Assert.False(desert.activeSelf);
		// Destruction lands only after a frame has run; from then on the destroyed GameObject
		// compares equal to null, as in Unity.
		main.DestroyTilesets();
		RunFrames(1);
		Assert.True(desert == null);
	}

	[Fact]
	public void MissingInstallBundlesPauseAndPromptForInstallAndOffRails()
	{
		Main main = StartGame();
		// A download prompt waits until the splash has lifted the blackout.
		RunFrames(90);
		// Both gates are revoked first, so the prompt is the only thing that can grant them again.
		main.ChangePermission(Main.DownloadGate.install, false);
		main.ChangePermission(Main.DownloadGate.off_rails, false);
		// The bundle sizes add up to 1,000,000 + 2,500,000 = 3,500,000, which the prompt shows as
		// 3.5, one unit per million bytes.
		foreach (BXmlNode node in Xml("<b><bundle name='core' gate='install' size='1000000'/><bundle name='maps' gate='off_rails' size='2500000'/></b>").FindChildren("bundle"))
		{
			Main.gameConfig.bundles.Add(new BundleConfig(node));
		}
		Call(main, "InitAssets");
		RunFrames(5);

		PopupWinController prompt = WinMgr.GetInstance().GetOpenPopup();
		Assert.Contains("3.5", prompt.bodyLabel.text);
		// A single accept grants both gates, not just install.
		prompt.DoAndHide();
		Assert.True(main.HasPermission(Main.DownloadGate.install));
		Assert.True(main.HasPermission(Main.DownloadGate.off_rails));
	}

	[Fact]
	public void ServerStartRegistersTheConfiguredProductsAndTheStoreAnswersUnpaid()
	{
		// Builds the scene the way the program does, with an auto-login local profile, so the
		// server start-up path runs instead of the dev map that StartGame loads.
		IOUtil.CreateOrLoadLocalProfile("default");
		IOUtil.WriteValueToLocalProfile("auto_login", "true");
		Main main = Program.BuildScene();
		// Frames run at 1/30 s until configs load, capped at 30 s of game time, so a start that
		// stalls fails the asserts rather than looping forever.
		while (!main.initConfigsComplete && Time.time < 30f)
		{
			Engine.RunFrame(1f / 30f);
		}
		Assert.True(main.initPurchasingComplete);
		Assert.True(BillingStore.IsRegistered("gems_pack_small"));
		// Nothing was bought, so the store has no completed transactions to hand over.
		Assert.Empty(BillingStore.TakeCompletedTransactions());
	}

	[Fact]
	public void BoughtStarterPackIsGrantedOnceFromTheStats()
	{
		Main main = StartGame();
		// The dev map is no login; what the server path leaves behind the signature check is one.
		typeof(Main).GetField("m_isPlayerLoaded", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, true);
		PlayerModel pm = main.pm;
		// Before the purchase stat exists, neither call grants anything.
		main.EnsurePurchases();
		main.EnsureStarterHouse();
		Assert.Equal(0, pm.GetTotalStat(TagEnum.STAT_MAP_EXPANSION));
		Assert.Equal(0, EntityController.GetCountByType(TagEnum.starter_house));

		// With the stat at 1, EnsurePurchases is called twice and EnsureStarterHouse is called
		// before and after frames. The result is still one map expansion and one house, so each
		// grant must be guarded against repeating; the frames let the first house land before the
		// second check.
		pm.SimAdd(TagEnum.STAT_STARTER_PACK_PURCHASED, 1);
		main.EnsurePurchases();
		main.EnsurePurchases();
		main.EnsureStarterHouse();
		RunFrames(5);
		main.EnsureStarterHouse();
		Assert.Equal(1, pm.GetTotalStat(TagEnum.STAT_MAP_EXPANSION));
		Assert.Equal(1, EntityController.GetCountByType(TagEnum.starter_house));
	}

	[Fact]
	public void IndustrialBlessingIsPlacedOnceFromAgeThree()
	{
		Main main = StartGame();
		// With the event on but the player below age three, no blessing is placed.
		GlobalVars.BlessingEventActive = true;
		main.EnsureIndustrialBlessing();
		Assert.Empty(main.tagQuery.Get(TagEnum.boost_industrial));

		// AGE is held as text in the attribs dictionary.
		main.pm.attribs.attribs["AGE"] = "3";
		// Repeated calls with frames in between still place one blessing and raise the stat to 1.
		main.EnsureIndustrialBlessing();
		RunFrames(5);
		main.EnsureIndustrialBlessing();
		RunFrames(5);
		Assert.Single(main.tagQuery.Get(TagEnum.boost_industrial));
		Assert.Equal(1, main.pm.GetTotalStat(TagEnum.STAT_INDUSTRIAL_BLESSING));
	}

	[Fact]
	public void NumbersAreFormattedInTheLanguageLocMgrSets()
	{
		try
		{
			// The finally block restores English because LocMgr.instance is shared by every test
			// in the collection.
			LocMgr.instance.SetLanguage("en");
			Assert.Equal("1,234,567", 1234567.ToDelimitedString());
			// 3.456 rounded to one decimal gives 3.5, then takes the language's decimal mark.
			Assert.Equal("3.5", 3.456f.ToDelimitedString(1));
			LocMgr.instance.SetLanguage("de");
			Assert.Equal("1.234.567", 1234567.ToDelimitedString());
			Assert.Equal("3,5", 3.456f.ToDelimitedString(1));
			// Text that is not a number comes back unchanged.
			Assert.Equal("12abc", "12abc".ToDelimitedString());
		}
		finally
		{
			LocMgr.instance.SetLanguage("en");
		}
	}

	[Fact]
	public void ConditionalSaleOpensAfterTheLoginsItWaitsForAcrossASaveAndLoad()
	{
		Main main = StartGame();
		PlayerModel pm = main.pm;
		// A single login does not open comeback_sale; a second login after a save and load does,
		// so the count must survive the round trip.
		pm.UpdateConditional(ConditionalID.Login, 1, string.Empty);
		pm.CheckConditionalSaleStatus();
		Assert.False(Main.gameConfig.saleConfigs.ContainsKey("comeback_sale"));

		SaveAndLoadAcrossDecimalSeparators(() => Util.JsonSerialize(pm.GetSaveData(true, false)), saved => pm.LoadData(Util.JsonDeserialize<Dictionary<string, object>>(saved)));
		Dictionary<string, object> window = ((List<Dictionary<string, object>>)pm.GetSaveData(true, false)["conditionals"])[0];
		// lastTime is saved as invariant-culture text and must fall within the last 60 s of
		// unwarped time, so loading must neither reset nor shift it.
		Assert.InRange(double.Parse((string)window["lastTime"], CultureInfo.InvariantCulture), Main.getUnwarpedTime() - 60, Main.getUnwarpedTime());
		pm.CheckConditionalSaleStatus();
		Assert.False(Main.gameConfig.saleConfigs.ContainsKey("comeback_sale"));
		pm.UpdateConditional(ConditionalID.Login, 1, string.Empty);
		pm.CheckConditionalSaleStatus();
		Assert.True(Main.gameConfig.saleConfigs.ContainsKey("comeback_sale"));
	}

	[Fact]
	public void ConditionsNeedingExtraDataNeverMatchWithoutItAndSessionsRollOver()
	{
		// Replaces the shared static GameConfig with an empty one.
		Main.gameConfig = new GameConfig();
		ConditionalInfo info = new ConditionalInfo();
		info.SetFromServer(new Dictionary<string, object>
		{
			{ "trackBySession", "true" }, { "conditionDuration", "2" },
			{ "conditions", new[]
			{
				new Dictionary<string, object> { { "conditionID", 1 }, { "frequency", 3 } },
				new Dictionary<string, object> { { "conditionID", 3 }, { "frequency", 1 }, { "extraData", "spring_sale" } },
			} },
		});
		ConditionalData login = info.GetTargets()[0];
		ConditionalData expired = info.GetTargets()[1];

		// The SaleExpired condition carries the extra data spring_sale, so it matches only that
		// text; an update with empty extra data leaves its count at 0.
		Assert.False(info.ContainsCondition(ConditionalID.SaleExpired, string.Empty));
		Assert.True(info.ContainsCondition(ConditionalID.SaleExpired, "spring_sale"));
		info.Update(ConditionalID.SaleExpired, 1, string.Empty);
		Assert.Equal(0, expired.currentFrequency);

		// Two logins bring the count to 2 of the 3 needed, and two session ticks use up the
		// conditionDuration of 2. The third login therefore opens a new window: the count restarts
		// at 1, the session count goes back to 0, and the conditions are not met.
		info.Update(ConditionalID.Login, 1, string.Empty);
		info.Update(ConditionalID.Login, 1, string.Empty);
		info.UpdateFulfillSessionAmount();
		info.UpdateFulfillSessionAmount();
		Assert.Equal(2, login.currentFrequency);
		info.Update(ConditionalID.Login, 1, string.Empty);
		Assert.Equal(1, login.currentFrequency);
		Assert.Equal(0, info.currentFullfillSessionAmount);
		Assert.False(info.HasMetConditionals());
	}

	[Fact]
	public void NativeServicesSendMailsShowAlertsAndRegisterForNotifications()
	{
		Main main = StartGame();
		// The sent-mail list is static, so it is cleared before counting.
		EtceteraAndroid.emails.Clear();
		NativeServices.InitiateCSEmail();
		NativeServices.InitiateFeedbackEmail();
		Assert.Equal(2, EtceteraAndroid.emails.Count);
		Assert.Equal(GlobalVars.CSEmail, EtceteraAndroid.emails[0].to);
		Assert.Contains("playerid=" + main.player.id.id, EtceteraAndroid.emails[1].body);

		string answer = null;
		// The t2 alert is requested while the two-button alert is still open, and its callback
		// never runs; the No click answers the first alert.
		NativeServices.ShowNativeAlert("t", "m", "Yes", "No", () => answer = "yes", () => answer = "no");
		NativeServices.ShowNativeAlert("t2", "m2", "Ok", () => answer = "refused");
		EtceteraAndroidManager.alertButtonClicked("No");
		Assert.Equal("no", answer);
		// Back on a one-button alert runs that button's action.
		NativeServices.ShowNativeAlert("t3", "m3", "Ok", () => answer = "back");
		Assert.Equal("t3", EtceteraAndroid.alerts.Last().title);
		EtceteraAndroidManager.alertCancelled();
		Assert.Equal("back", answer);
		// Back on a two-button alert answers nothing and lets the next alert show.
		NativeServices.ShowNativeAlert("t4", "m4", "Yes", "No", () => answer = "yes", () => answer = "no");
		EtceteraAndroidManager.alertCancelled();
		NativeServices.ShowNativeAlert("t5", "m5", "Ok", () => answer = "ok");
		Assert.Equal("back", answer);
		Assert.Equal("t5", EtceteraAndroid.alerts.Last().title);

		NativeServices.RegisterRemoteNotifications();
		Assert.NotEmpty(GoogleCloudMessaging.registeredSenderIds);
		GoogleCloudMessagingManager.registrationSucceeded("reg-1");
		Assert.Equal("reg-1", main.notificationId);
	}

	[Fact]
	public void TreasurePassesComeByPriorityWithoutTheOnesBoughtAndDropByHash()
	{
		Main main = StartGame();
		// Passes are listed by priority, summer before spring.
		Assert.Equal(new[] { "crown_pass_summer", "crown_pass_spring" }, Util.GetPrioritizedListOfTreasurePassConfig().Select(p => p.id));
		// A login-bonus entry for crown_pass_summer counts as that pass being bought, which leaves
		// only spring.
		main.pm.sm.LoadDailyMuseumData(new Dictionary<string, object> { { "loginBonuses", new Dictionary<string, object> { { "crown_pass_summer", 1 } } } });
		Assert.Equal(1, Util.GetNumUnpurchasedTreasurePasses());
		Assert.Equal("crown_pass_spring", Util.GetPrioritizedListOfTreasurePassConfig().Single().id);

		// The hash listed twice removes crown_pass_spring once and reports true; a second call
		// finds nothing left to remove and reports false.
		Assert.True(Util.RemoveTreasurePassHashes(new[] { "5f3a", "5f3a" }));
		Assert.False(Main.gameConfig.treasurePassEventConfigs.ContainsKey("crown_pass_spring"));
		Assert.False(Util.RemoveTreasurePassHashes(new[] { "5f3a" }));
	}
}
