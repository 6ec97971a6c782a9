/*
 * Drives the game's windows through WinMgr after a full game start. It checks what their labels,
 * buttons and grids show, and what they change in the player's data. Taps call a button's click
 * listener directly, and RunFrames lets windows that lay out or animate over several frames catch
 * up before the asserts. Museum tests load a fresh set of artifacts and exhibits with LoadMuseum,
 * building each artifact as a plain dictionary with Art. Grids are read back as the names of their
 * active slots, in child order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class WindowTests : GameTestBase
{
	/// <summary>
	/// Every museum test works in the statue category, which matches the "category" value that Art
	/// writes.
	/// </summary>
	private static readonly ArtifactCategory Statues = new ArtifactCategory("statue");

	/// <summary>
	/// Calls the click handler directly, so no input or collider is involved, and hidden buttons
	/// can still be tapped.
	/// </summary>
	private static void Tap(GameObject go)
	{
		UIEventListener.Get(go).OnClick();
	}

	/// <summary>
	/// Builds one PEACE-wing statue record whose name is "art" plus its id, which the name asserts
	/// rely on; upgradeEnd defaults to 0.
	/// </summary>
	private static Dictionary<string, object> Art(int id, int quality, int level, double upgradeEnd = 0)
	{
		return new Dictionary<string, object> { ["id"] = id, ["name"] = "art" + id, ["category"] = "statue", ["wing"] = "PEACE", ["quality"] = quality, ["level"] = level, ["upgradeEnd"] = upgradeEnd };
	}

	/// <summary>
	/// Exhibits are records holding a slot index and an artifactId; ToList&lt;object&gt; turns the
	/// dictionary array into the object list that LoadMuseumData reads.
	/// </summary>
	private static void LoadMuseum(Main main, object[] exhibits, params Dictionary<string, object>[] artifacts)
	{
		main.pm.sm.LoadMuseumData(new Dictionary<string, object> { ["artifacts"] = artifacts.ToList<object>(), ["exhibits"] = exhibits.ToList() });
	}

	/// <summary>
	/// Inactive slots are skipped, so the list holds only what the grid shows; every active slot
	/// needs a Name child with a UILabel.
	/// </summary>
	private static List<string> Names(Transform parent)
	{
		List<string> names = new List<string>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform slot = parent.GetChild(i);
			if (slot.gameObject.activeSelf)
			{
				names.Add(slot.Find("Name").GetComponent<UILabel>().text);
			}
		}
		return names;
	}

	[Fact]
	public void AccountLinkFillsBothSlotsAndLoadsTheChosenSave()
	{
		Main main = StartGame();
		// 77 becomes the user id once this save is loaded, while Rival and 250 fill the load
		// slot's name and medal labels.
		WinMgr.GetInstance().ShowAccountSyncWin(77, "Rival", "Clan", 1, 250);
		AccountSyncWinController win = UnityEngine.Object.FindObjectOfType<AccountSyncWinController>();
		Assert.Equal("Name: Rival", win.loadGameSlot.nameLabel.text);
		Assert.Equal("Medals: 250", win.loadGameSlot.medalLabel.text);
		Assert.Equal("Name: " + main.pm.id.name, win.overwriteGameSlot.nameLabel.text);

		// The landing button only moves to a confirm step showing the same save; the save loads on
		// the confirm tap, and the window then closes.
		Tap(win.landingLoadButton);
		Assert.True(win.confirmWin.activeSelf);
		Assert.False(win.landingWin.activeSelf);
		Assert.Equal("Name: Rival", win.confirmGameSlot.nameLabel.text);
		Tap(win.confirmLoadButton);
		Assert.False(win.gameObject.activeSelf);
		Assert.Equal(77, main.GetUserId());
	}

	[Fact]
	public void AchievementsTrackTheLifetimeStatAndAClaimedTierPaysAndIsSaved()
	{
		Main main = StartGame();
		// One campaign victory makes the first tier of the campaign_victor achievement claimable,
		// so its claim button shows.
		QuestMgr.AddLifetimeStat(TagEnum.campaign_victory, 1);
		WinMgr.GetInstance().ShowAchieveGoalsWin();
		RunFrames(2);
		AchievementWinController win = UnityEngine.Object.FindObjectOfType<AchievementWinController>();
		AchievementSlotController slot = win.achievementSlotContainer.transform.Find("campaign_victor").GetComponent<AchievementSlotController>();
		Assert.Equal("Win 1 campaign battles.", slot.descLabel.text);
		Assert.True(slot.claimButton.activeSelf);
		Assert.Equal("1/6", win.completedLabel.text);
		// Two slots, fewer than the three rows shown: the list stays at its top.
		Assert.Equal(0f, win.achievementSlotContainer.transform.parent.localPosition.y);

		int gems = main.pm.GetTotalStat(TagEnum.GEMS);
		Tap(slot.claimButton);
		Assert.Equal(gems + 5, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.False(slot.claimButton.activeSelf);
		Assert.Equal("1/5", slot.m_progressBar.transform.Find("ProgressLabel").GetComponent<UILabel>().text);

		// The claim is read back through the save data: the achievement is reset, then reloaded
		// from the "achievements" entry, so the claimed flag and the count of 1 must come from
		// what was saved.
		object saved = null;
		main.GetSaveData(data => saved = data);
		AchievementMgr.instance.achievements[0].Reset();
		AchievementMgr.instance.LoadObject(((Dictionary<string, object>)saved)["achievements"]);
		Assert.True(AchievementMgr.instance.achievements[0].tiers[0].RewardClaimed());
		Assert.Equal(1, AchievementMgr.instance.achievements[0].tiers[0].GetCurrentAmount());
	}

	[Fact]
	public void ATierClaimsOnceAndItsClaimRestartsTheStreak()
	{
		Main main = StartGame();
		// Uses whichever achievement reports itself as a streak; three added wins make its current
		// tier claimable.
		Achievement streak = AchievementMgr.instance.achievements.Find(a => a.GetIsStreak());
		for (int i = 0; i < 3; i++)
		{
			QuestMgr.AddLifetimeStat(TagEnum.current_mp_win_streak, 1);
		}
		AchievementTier tier = streak.GetCurrentTier();
		Assert.True(tier.CanClaimReward());
		int gems = main.pm.GetTotalStat(TagEnum.GEMS);
		// Claiming pays 10 gems, resets the current streak to 0 while the best streak keeps 3, and
		// completes the tier so it cannot be claimed again.
		tier.ClaimReward();

		Assert.Equal(gems + 10, main.pm.GetTotalStat(TagEnum.GEMS));
		Assert.Equal(0, main.pm.GetLifetimeQuestStat(TagEnum.current_mp_win_streak));
		Assert.Equal(3, main.pm.GetLifetimeQuestStat(TagEnum.best_mp_win_streak));
		Assert.True(tier.IsComplete());
		Assert.False(tier.CanClaimReward());
	}

	[Fact]
	public void ArtifactSelectListsBestFirstAndAssignsTheTappedOne()
	{
		Main main = StartGame();
		LoadMuseum(main, new object[0], Art(1, 2, 3), Art(2, 3, 1), Art(3, 2, 2, 1e12), Art(4, 2, 5));
		Artifact chosen = null;
		WinMgr.GetInstance().ShowArtifactSelectWin(null, Statues, MuseumWing.PEACE, a => chosen = a);
		ArtifactSelectWinController win = UnityEngine.Object.FindObjectOfType<ArtifactSelectWinController>();
		RunFrames(2);
		// art3 comes first because of its nonzero upgradeEnd; the rest follow by quality, then
		// level, descending: art2 (quality 3), art4 (level 5), art1 (level 3).
		Assert.Equal(new[] { "art3", "art2", "art4", "art1" }, Names(win.artifactGrid.transform));

		// Child 1 is art2, so tapping it selects id 2; Select then reports it and puts it in the
		// first active PEACE statue slot.
		Tap(win.artifactGrid.transform.GetChild(1).gameObject);
		Assert.Equal(2, win.GetSelected().id);
		Tap(win.selectButton);
		Assert.Equal(2, chosen.id);
		Assert.Equal(chosen, main.pm.sm.GetActiveArtifacts(MuseumWing.PEACE, Statues, ArtifactRegion.ALL)[0]);
		Assert.False(win.gameObject.activeSelf);

		// Reopened with art2 assigned, the grid starts with a blank entry and leaves art2 out;
		// choosing the blank and confirming the popup unassigns it and reports null.
		WinMgr.GetInstance().ShowArtifactSelectWin(chosen, Statues, MuseumWing.PEACE, a => chosen = a);
		RunFrames(2);
		Assert.Equal(new[] { "", "art3", "art4", "art1" }, Names(win.artifactGrid.transform));
		Tap(win.artifactGrid.transform.GetChild(0).gameObject);
		Tap(win.selectButton);
		Tap(UnityEngine.Object.FindObjectOfType<PopupWinController>().okButton);
		Assert.Null(chosen);
		Assert.Null(main.pm.sm.GetActiveArtifacts(MuseumWing.PEACE, Statues, ArtifactRegion.ALL)[0]);
		Assert.False(win.gameObject.activeSelf);
	}

	[Fact]
	public void ArtifactSelectKeepsItsWindowAndReportsNothingWhenTheAssignFails()
	{
		Main main = StartGame();
		// Artifacts 1 and 2 already sit in slots 0 and 1, so only art3 is listed and preselected.
		// Its assignment fails, so the callback never runs, the window stays open and no
		// museum_equip event is queued or sent.
		LoadMuseum(main, new object[] { new Dictionary<string, object> { ["slot"] = 0, ["artifactId"] = 1 }, new Dictionary<string, object> { ["slot"] = 1, ["artifactId"] = 2 } }, Art(1, 1, 1), Art(2, 1, 1), Art(3, 1, 1));
		bool reported = false;
		WinMgr.GetInstance().ShowArtifactSelectWin(null, Statues, MuseumWing.PEACE, a => reported = true);
		ArtifactSelectWinController win = UnityEngine.Object.FindObjectOfType<ArtifactSelectWinController>();
		RunFrames(2);
		Assert.Equal(3, win.GetSelected().id);
		Tap(win.selectButton);
		Assert.False(reported);
		Assert.True(win.gameObject.activeSelf);
		Assert.DoesNotContain(Analytics.queue.Concat(Analytics.dispatched), e => e.name == "museum_equip");
	}

	[Fact]
	public void ArtifactSelectOpensOnAnEmptyCategoryWithNothingSelected()
	{
		StartGame();
		// No museum data is loaded, so the category has nothing to list, and a null callback is
		// passed because nothing can be selected.
		WinMgr.GetInstance().ShowArtifactSelectWin(null, Statues, MuseumWing.PEACE, null);
		ArtifactSelectWinController win = UnityEngine.Object.FindObjectOfType<ArtifactSelectWinController>();
		Assert.Null(win.GetSelected());
		Assert.Equal("ButtonDEAD", win.selectButton.GetComponent<UIButton>().normalSprite);
	}

	[Fact]
	public void ArtifactSwapMovesTheArtifactIntoTheTappedExhibit()
	{
		Main main = StartGame();
		// The museum is placed and added to the simulation right away rather than on a later
		// frame.
		main.TryPlaceMuseum();
		main.ProcessAddToSimulationQueueNow();
		LoadMuseum(main, new object[] { new Dictionary<string, object> { ["slot"] = 0, ["artifactId"] = 1 } }, Art(1, 1, 1), Art(2, 4, 1));
		// The first assignable statue is art2, the one not already on exhibit in slot 0.
		Artifact moved = main.pm.sm.GetAssignableArtifacts(Statues, ArtifactRegion.ALL, MuseumWing.PEACE)[0];
		WinMgr.GetInstance().ShowArtifactSwapWin(moved, Statues, MuseumWing.PEACE, null);
		ArtifactSwapWinController win = UnityEngine.Object.FindObjectOfType<ArtifactSwapWinController>();
		Assert.Equal("art1", win.firstExhibit.nameLabel.text);
		Assert.True(win.secondExhibit.emptyLabel.activeSelf);

		// Tapping the filled first exhibit puts the moved artifact in place of art1 and leaves
		// slot 1 empty; empty slots map to 0 in the id list.
		Tap(win.firstExhibit.gameObject);
		List<Artifact> shown = main.pm.sm.GetActiveArtifacts(MuseumWing.PEACE, Statues, ArtifactRegion.ALL);
		Assert.Equal(new[] { 2, 0 }, shown.Select(a => a == null ? 0 : a.id));
		Assert.False(win.gameObject.activeSelf);

		// Second path: tapping inventory grid child 2 opens the same swap window instance again,
		// and tapping the empty second exhibit equips it. The analytics entry shows artifact 1,
		// the one the first swap took off exhibit.
		WinMgr.GetInstance().ShowArtifactWin(Statues, MuseumWing.PEACE);
		Transform grid = UnityEngine.Object.FindObjectOfType<ArtifactInventoryWinController>().artifactGrid.transform;
		Tap(grid.GetChild(2).gameObject);
		Tap(win.secondExhibit.gameObject);
		Assert.False(win.gameObject.activeSelf);
		Assert.True(grid.GetChild(2).GetComponent<ArtifactInventorySlotController>().onShowBadge.activeSelf);
		Analytics.Entry equip = Analytics.queue.Concat(Analytics.dispatched).Last(e => e.name == "museum_equip");
		Assert.Equal(new object[] { "equip", 1 }, new[] { equip.fields["action"], equip.fields["artifact"] });

		// A fresh StatManager loaded from the saved museum data still has art2 in slot 0, so the
		// first swap persists.
		StatManager reloaded = new StatManager(main.pm);
		reloaded.LoadMuseumData(main.pm.GetMuseumData());
		Assert.Equal(2, reloaded.GetActiveArtifacts(MuseumWing.PEACE, Statues, ArtifactRegion.ALL)[0].id);
	}

	[Fact]
	public void SortMenuReordersTheInventory()
	{
		Main main = StartGame();
		LoadMuseum(main, new object[0], Art(1, 3, 1), Art(2, 1, 4), Art(3, 3, 2), Art(4, 2, 3));
		WinMgr.GetInstance().ShowArtifactWin(Statues, MuseumWing.PEACE);
		ArtifactInventoryWinController win = UnityEngine.Object.FindObjectOfType<ArtifactInventoryWinController>();
		// By default the four artifacts are listed by id from highest to lowest.
		Assert.Equal(new[] { "art4", "art3", "art2", "art1" }, Names(win.artifactGrid.transform));

		Tap(win.sortButton);
		Transform buttons = win.sortMenu.grid.transform;
		// Button 2 sorts by quality, highest first, and breaks the art3/art1 tie by level; picking
		// a sort also closes the menu.
		Tap(buttons.GetChild(2).gameObject);
		Assert.False(win.sortMenu.gameObject.activeSelf);
		Assert.Equal(new[] { "art3", "art1", "art4", "art2" }, Names(win.artifactGrid.transform));
		// A second tap on the same button reverses the order exactly.
		Tap(buttons.GetChild(2).gameObject);
		Assert.Equal(new[] { "art2", "art4", "art3", "art1" }, Names(win.artifactGrid.transform));
		// Buttons stay tappable after the menu hides because Tap calls handlers directly; two taps
		// on button 3 leave levels ascending (1 to 4), and two on button 1 leave ids ascending.
		Tap(buttons.GetChild(3).gameObject);
		Tap(buttons.GetChild(3).gameObject);
		Assert.Equal(new[] { "art1", "art3", "art4", "art2" }, Names(win.artifactGrid.transform));
		Tap(buttons.GetChild(1).gameObject);
		Tap(buttons.GetChild(1).gameObject);
		Assert.Equal(new[] { "art1", "art2", "art3", "art4" }, Names(win.artifactGrid.transform));
	}

	[Fact]
	public void CraftWindowRevealsAChainWithEachQualityAnimation()
	{
		StartGame();
		// The second artifact carries a modifier id with no definition, and the window must still
		// reveal it.
		Dictionary<string, object> unknownModifier = Art(2, 3, 1);
		unknownModifier["modifiers"] = new List<object> { new Dictionary<string, object> { ["id"] = "no_such_modifier", ["amount"] = 5 } };
		List<Artifact> artifacts = new[] { Art(1, 1, 1), unknownModifier }.Select(Artifact.FromData).ToList();
		bool done = false;
		WinMgr.GetInstance().ShowCraftArtifactAnimWin(artifacts, () => done = true);
		CraftArtifactAnimWinController win = UnityEngine.Object.FindObjectOfType<CraftArtifactAnimWinController>();
		// A base intro plays first; by frame 90 the first artifact's 1-star clip has played, a
		// continue prompt shows, and close stays hidden while artifacts remain.
		Assert.True(win.craftAnim.IsPlaying("MuseumCraftBaseAnim"));
		Assert.Equal("art1", win.titleLabel.text);
		RunFrames(90);
		Assert.Equal("MuseumCraftAnim_1Star", win.craftAnim.clip.name);
		Assert.True(win.continueLabel.gameObject.activeSelf);
		Assert.False(win.closeButton.activeSelf);

		// A tap moves to art2 and its 3-star clip; after the last reveal the close button appears,
		// runs the done callback and hides the window.
		Tap(win.inputCollider);
		Assert.Equal("art2", win.titleLabel.text);
		Assert.True(win.craftAnim.IsPlaying("MuseumCraftAnim_3Stars"));
		RunFrames(40);
		Assert.True(win.closeButton.activeSelf);
		Tap(win.closeButton);
		Assert.True(done);
		Assert.False(win.gameObject.activeSelf);

		// A tap that skips the first intro plays its quality clip once: the chain goes on.
		WinMgr.GetInstance().ShowCraftArtifactAnimWin(new[] { Art(1, 1, 1), Art(2, 3, 1) }.Select(Artifact.FromData).ToList(), null);
		// One frame lets the window begin its intro before the tap skips it.
		RunFrames(1);
		Tap(win.inputCollider);
		RunFrames(90);
		Assert.True(win.continueLabel.gameObject.activeSelf);
		Assert.False(win.closeButton.activeSelf);
	}

	[Fact]
	public void ResearchClaimShowsTheNewFiguresAndContinuesOnATapAfterTheReveal()
	{
		StartGame();
		int continued = 0;
		// The window is set up through the callback passed to ShowResearchClaim, here for
		// event_ninja at level 1; its health slot shows 90 with no delta.
		WinMgr.GetInstance().ShowResearchClaim(w => w.SetupTroop(TagEnum.event_ninja, 1, () => continued++));
		ResearchClaimWinController win = UnityEngine.Object.FindObjectOfType<ResearchClaimWinController>();
		ResearchClaimSlotController health = win.statSlot;
		Assert.Equal("90", health.valueLabel.text);
		Assert.False(health.deltaLabel.gameObject.activeSelf);

		// The first tap only finishes the reveal and does not continue.
		Tap(win.inputCollider);
		Assert.Equal(0, continued);
		RunFrames(2);
		Transform grid = win.statGrid.transform;
		// After two frames the active stat slots are centred: the first sits at negative x,
		// mirroring the last active one to 3 decimal places.
		Assert.True(grid.GetChild(0).localPosition.x < 0f);
		Assert.Equal(-grid.GetChild(0).localPosition.x, Enumerable.Range(0, grid.childCount).Select(grid.GetChild).Last(t => t.gameObject.activeSelf).localPosition.x, 3);
		// Only this second tap runs the continue callback.
		Tap(win.inputCollider);
		Assert.Equal(1, continued);
	}

	[Fact]
	public void ResearchClaimAtLevelOneShowsTheUnitsPerUseUnchanged()
	{
		StartGame();
		XmlDocument xml = new XmlDocument();
		// Replaces the troop config with a single-level support_heli whose unitsPerUse is 4, so
		// the level 1 claim has just this one level's values.
		xml.LoadXml("<config><troops><troop id=\"support_heli\" type=\"troop\"><tag id=\"deploys_units\"/><tag id=\"cannot_attack\"/>"
			+ "<level n=\"1\" health=\"300\" deployCooldown=\"30\" deployedUnit=\"defender_soldier\" unitsPerUse=\"4\"/></troop></troops></config>");
		BXmlDocument doc = new BXmlDocument();
		doc.Load(xml);
		TroopConfig.Init(doc.Root);
		WinMgr.GetInstance().ShowResearchClaim(w => w.SetupTroop(TagEnum.support_heli, 1, null));
		ResearchClaimWinController win = UnityEngine.Object.FindObjectOfType<ResearchClaimWinController>();
		Transform grid = win.statGrid.transform;
		// Single also checks that exactly one active slot uses the wave-size icon.
		ResearchClaimSlotController units = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<ResearchClaimSlotController>())
			.Single(s => s.gameObject.activeSelf && s.iconSprite.spriteName == "icon_action_wave_size");
		Assert.Equal("4", units.valueLabel.text);
		Assert.False(units.deltaLabel.gameObject.activeSelf);
	}
}
