/*
 * Drives the pop-up shown when a troop, spell, coalition helper or library tech upgrade is
 * claimed. A Setup method fills the header and a pooled list of stat rows, each comparing the new
 * level's value with the previous level's. Before that, SetupUI or SetupLibraryUI rewinds and
 * plays the matching reveal animation and stores the continue callback in onClick, which
 * AddOnContinue can also supply later. Init must run first, since it creates the slot pool and
 * wires the tap handlers. Taps skip a playing reveal and then call onClick; with no callback, the
 * close button hides the window and rewinds both animations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResearchClaimWinController : MonoBehaviour
{
	/// <summary>
	/// Must be called before any Setup method. It creates statSlots with the scene's template slot
	/// as entry 0, starts with the close button hidden, fills the localized labels and installs
	/// both click handlers.
	/// </summary>
	public void Init()
	{
		this.statSlots = new List<ResearchClaimSlotController>();
		this.statSlots.Add(this.statSlot);
		this.closeButton.SetActive(false);
		this.closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gift_button");
		// The subtitle and continueLabel both carry the tap-to-continue text. The subtitle stays
		// hidden until a continue callback exists and the reveal has ended.
		this.subtitleLabel.gameObject.SetActive(false);
		this.subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
		this.continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
		// Close handler: hides the window through WinMgr, then samples each reveal clip at time 0
		// and stops it, so both animated hierarchies sit at their first frame while hidden. It
		// also hides the close button so it is not visible when the window next opens.
		UIEventListener.Get(this.closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("claim_research_win_close_click");
			WinMgr.GetInstance().HideResearchClaim();
			// Sampling the clip on its object and then calling Sample applies the first frame to
			// the objects before the component is stopped.
			this.researchAnim.clip.SampleAnimation(this.researchAnim.gameObject, 0f);
			this.researchAnim.Sample();
			this.researchAnim.Stop();
			this.libraryClaimAnim.clip.SampleAnimation(this.libraryClaimAnim.gameObject, 0f);
			this.libraryClaimAnim.Sample();
			this.libraryClaimAnim.Stop();
			this.closeButton.SetActive(false);
		};
		// Tap handler: a tap during the research reveal sets every state to normalizedTime 1 so
		// the clip ends at once. With no continue callback, the close button appears immediately
		// instead of waiting. The research reveal is checked first, so if both reveals were
		// playing, only that one is skipped by this tap.
		UIEventListener.Get(this.inputCollider).onClick = delegate(GameObject go)
		{
			if (this.researchAnim.isPlaying)
			{
				// Enumerating a Unity Animation component yields its AnimationState entries;
				// normalizedTime 1 is the end of each clip.
				foreach (AnimationState animState in this.researchAnim)
				{
					animState.normalizedTime = 1f;
				}
				// With a callback present, nothing is shown here. The subtitle comes later from
				// the callback scheduled in SetupUI or SetupLibraryUI, and the first tap after the
				// reveal stops invokes onClick.
				if (this.onClick == null)
				{
					this.subtitleLabel.gameObject.SetActive(false);
					this.closeButton.SetActive(true);
				}
			}
			// The continue callback runs only when neither reveal is playing.
			else if (this.libraryClaimAnim.isPlaying)
			{
				// Same skip for the library reveal started by SetupLibraryUI.
				foreach (AnimationState animState in this.libraryClaimAnim)
				{
					animState.normalizedTime = 1f;
				}
				if (this.onClick == null)
				{
					this.subtitleLabel.gameObject.SetActive(false);
					this.closeButton.SetActive(true);
				}
			}
			else if (this.onClick != null)
			{
				// onClick is not cleared here, so each later tap calls it again until a Setup
				// method replaces it.
				this.onClick();
			}
		};
	}

	/// <summary>
	/// Attaches a continue callback after a Setup call that was given none. Only the first callback
	/// is kept: if onClick is already set, the call does nothing. During a reveal nothing is
	/// toggled here, because the delayed callback from the null branch of SetupUI or SetupLibraryUI
	/// checks onClick when it runs and shows the subtitle instead of the close button.
	/// </summary>
	public void AddOnContinue(Action onContinue)
	{
		if (this.onClick == null)
		{
			this.onClick = onContinue;
			// With both reveals already finished, the close button is swapped for the
			// tap-to-continue subtitle right away.
			if (!this.libraryClaimAnim.isPlaying && !this.researchAnim.isPlaying)
			{
				this.closeButton.SetActive(false);
				this.subtitleLabel.gameObject.SetActive(true);
			}
		}
	}

	public void Update()
	{
	}

	/// <summary>
	/// Library counterpart of SetupUI: replaces onClick (even with null), hides the research
	/// container, shows the library one, then rewinds libraryClaimAnim to frame 0 and plays it. The
	/// callback handed to Util.WaitSeconds with the clip length decides what follows the reveal.
	/// </summary>
	private void SetupLibraryUI(Action onContinue)
	{
		this.onClick = onContinue;
		this.animationContainer.SetActive(false);
		this.libraryAnimationController.SetActive(true);
		this.libraryClaimAnim.clip.SampleAnimation(this.libraryClaimAnim.gameObject, 0f);
		this.libraryClaimAnim.Sample();
		this.libraryClaimAnim.Play();
		// Without a callback, the choice is made inside the scheduled callback rather than now. A
		// callback added through AddOnContinue in the meantime therefore turns the close button
		// into the subtitle.
		if (onContinue == null)
		{
			this.subtitleLabel.gameObject.SetActive(false);
			Util.WaitSeconds(this.libraryClaimAnim.clip.length, delegate
			{
				if (this.onClick == null)
				{
					this.closeButton.SetActive(true);
				}
				else
				{
					this.subtitleLabel.gameObject.SetActive(true);
				}
			}, null);
		}
		else
		{
			// With a callback, the close button is not shown here; the subtitle appears when the
			// scheduled callback runs, even if a tap skipped the reveal earlier.
			this.closeButton.SetActive(false);
			Util.WaitSeconds(this.libraryClaimAnim.clip.length, delegate
			{
				this.subtitleLabel.gameObject.SetActive(true);
			}, null);
		}
	}

	/// <summary>
	/// Same flow as SetupLibraryUI for the research reveal: animationContainer shown, library
	/// container hidden, researchAnim rewound and played, and the same split on onContinue.
	/// SetupTroop, SetupSpell and SetupCoalition all start here, so onClick is reset on each such
	/// claim.
	/// </summary>
	private void SetupUI(Action onContinue)
	{
		this.onClick = onContinue;
		this.libraryAnimationController.SetActive(false);
		this.animationContainer.SetActive(true);
		this.researchAnim.clip.SampleAnimation(this.researchAnim.gameObject, 0f);
		this.researchAnim.Sample();
		this.researchAnim.Play();
		if (onContinue == null)
		{
			this.subtitleLabel.gameObject.SetActive(false);
			Util.WaitSeconds(this.researchAnim.clip.length, delegate
			{
				if (this.onClick == null)
				{
					this.closeButton.SetActive(true);
				}
				else
				{
					this.subtitleLabel.gameObject.SetActive(true);
				}
			}, null);
		}
		else
		{
			this.closeButton.SetActive(false);
			Util.WaitSeconds(this.researchAnim.clip.length, delegate
			{
				this.subtitleLabel.gameObject.SetActive(true);
			}, null);
		}
	}

	/// <summary>
	/// Fills the window for a troop at troopLevel. Each candidate stat is computed for troopLevel
	/// and troopLevel - 1 and passed to a slot as a title, the previous value's text, a signed
	/// change and an icon. At level 1 the previous values equal the current ones, so each row shown
	/// has change 0. Above level 1, a row appears only when its test finds an improvement. Rows are
	/// drawn from the pool in order through slotIndex, and leftover rows are hidden at the end.
	/// </summary>
	public void SetupTroop(TagEnum type, int troopLevel, Action onContinue)
	{
		this.SetupUI(onContinue);
		this.troopLabel.text = TroopConfig.GetDisplayName(type, troopLevel);
		// Generals get a numeric level label. Other troops get the upgrade-unlocked text above
		// level 1 and the troop-unlocked text at level 1.
		if (TroopConfig.GetType(type) == TagEnum.general)
		{
			this.troopLevelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), troopLevel);
		}
		else if (troopLevel > 1)
		{
			// The bracketed prefix is an NGUI color tag applied to the localized text.
			this.troopLevelLabel.text = "[83ff97]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("claim_window_upgrade_unlocked");
		}
		else
		{
			this.troopLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("claim_window_troop_unlocked");
		}
		string unitSpriteName = Util.GetUnitSpriteName(type, troopLevel, string.Empty);
		this.iconSprite.SetUISpriteNameUsingXmlId(unitSpriteName, false);
		WinMgr.MakePixelPerfectTimesPercent(this.iconSprite, 2f);
		int slotIndex = 0;
		TagEnum nation = Main.GetInstance().pm.GetNation();
		TroopLevelConfig levelConfig = TroopConfig.GetLevelConfig(type, troopLevel);
		// At level 1, prevLevelConfig falls back to the current config, so the strafing, bombing
		// and cost comparisons below give zero instead of querying level 0.
		TroopLevelConfig prevLevelConfig = (troopLevel <= 1) ? levelConfig : TroopConfig.GetLevelConfig(type, troopLevel - 1);
		float maxHealthWithBonusesAtHome = TroopConfig.GetMaxHealthWithBonusesAtHome(type, nation, troopLevel);
		float prevMaxHealth = (troopLevel <= 1) ? maxHealthWithBonusesAtHome : TroopConfig.GetMaxHealthWithBonusesAtHome(type, nation, troopLevel - 1);
		// Hitpoint row: always at level 1, and above that only when max health grew by more than
		// Mathf.Epsilon. For example, 450 → 500 shows "450" with +50.
		if (troopLevel <= 1 || maxHealthWithBonusesAtHome - prevMaxHealth > Mathf.Epsilon)
		{
			ResearchClaimSlotController hitpointsSlot = this.GetSlotController(slotIndex);
			hitpointsSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints"), NumericFormatter.ToDelimitedString(prevMaxHealth), maxHealthWithBonusesAtHome - prevMaxHealth, "icon_action_hitpoints");
			slotIndex++;
		}
		// Troops tagged cannot_attack get no damage rows.
		if (!TroopConfig.HasTag(type, TagEnum.cannot_attack))
		{
			int flatDamageBonus = TroopConfig.GetFlatDamageBonus(type, nation, troopLevel);
			float damage = TroopConfig.GetDamageWithBonuses(type, nation, troopLevel);
			// The flat bonus is added before dividing by attack speed. For example, 36 + 4 at
			// attack speed 2 gives (int)(40 / 2) = 20; the cast truncates, so 41 / 2 also gives
			// 20.
			damage += flatDamageBonus;
			float attackSpeedWithBonuses = TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel);
			int dps = 0;
			// A zero or negative attack speed leaves DPS at 0 rather than dividing by it.
			if (attackSpeedWithBonuses > 0f)
			{
				dps = (int)(damage / attackSpeedWithBonuses);
			}
			float prevDamage = (troopLevel <= 1) ? damage : (TroopConfig.GetDamageWithBonuses(type, nation, troopLevel - 1) + flatDamageBonus);
			float prevAttackSpeed = (troopLevel <= 1) ? attackSpeedWithBonuses : TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel - 1);
			int prevDps = 0;
			if (prevAttackSpeed > 0f)
			{
				prevDps = (int)(prevDamage / prevAttackSpeed);
			}
			// Hybrid troops show their raw damage, truncated, for both levels instead of the
			// per-speed figure.
			if (TroopConfig.IsHybrid(type, nation, troopLevel))
			{
				dps = (int)damage;
				prevDps = (int)prevDamage;
			}
			string dpsTitle;
			string spriteName;
			// Healers only change the title and icon; the numbers are computed the same way.
			if (TroopConfig.HasTag(type, TagEnum.healer))
			{
				dpsTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps_heal");
				spriteName = "icon_action_heals";
			}
			else
			{
				dpsTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
				spriteName = "icon_action_dps";
			}
			// This is an integer test: above level 1, DPS must rise by at least 1 after truncation
			// for the row to appear.
			if (troopLevel <= 1 || dps - prevDps > 0)
			{
				ResearchClaimSlotController dpsSlot = this.GetSlotController(slotIndex);
				dpsSlot.Init(dpsTitle, NumericFormatter.ToDelimitedString(prevDps), dps - prevDps, spriteName);
				slotIndex++;
			}
			// Bonus-target row: only when this level's config names a damageBonusTarget, and never
			// for rangedsiege or supplywagon. Damage is scaled damage times the bonus modifier
			// plus the flat bonus; for example, 40 × 1.5 + 4 = 64 at attack speed 2 gives 32.
			if (levelConfig.damageBonusTarget != TagEnum.none && type != TagEnum.rangedsiege && type != TagEnum.supplywagon)
			{
				float bonusDamage = TroopConfig.GetDamageWithBonuses(type, nation, troopLevel) * TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel, null);
				bonusDamage += flatDamageBonus;
				float bonusAttackSpeed = TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel);
				int bonusDps = 0;
				if (bonusAttackSpeed > 0f)
				{
					bonusDps = (int)(bonusDamage / bonusAttackSpeed);
				}
				float prevBonusDamage = (troopLevel <= 1) ? bonusDamage : (TroopConfig.GetDamageWithBonuses(type, nation, troopLevel - 1) * TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel - 1, null) + flatDamageBonus);
				float prevBonusAttackSpeed = (troopLevel <= 1) ? bonusAttackSpeed : TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel - 1);
				int prevBonusDps = 0;
				if (prevBonusAttackSpeed > 0f)
				{
					prevBonusDps = (int)(prevBonusDamage / prevBonusAttackSpeed);
				}
				if (TroopConfig.IsHybrid(type, nation, troopLevel))
				{
					bonusDps = (int)bonusDamage;
					prevBonusDps = (int)prevBonusDamage;
				}
				if (troopLevel <= 1 || (float)bonusDps - (float)prevBonusDps > Mathf.Epsilon)
				{
					ResearchClaimSlotController bonusDpsSlot = this.GetSlotController(slotIndex);
					// The row title key comes from Util.GetDamageBonusTargetTextId for this
					// level's config.
					bonusDpsSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(Util.GetDamageBonusTargetTextId(levelConfig)), NumericFormatter.ToDelimitedString(prevBonusDps), bonusDps - prevBonusDps, "icon_action_dps");
					slotIndex++;
				}
			}
		}
		// Extra rows for troops tagged deploys_units: first-deploy time, repeat cooldown, units
		// per deployment, and the deployed unit's DPS and health.
		if (TroopConfig.HasTag(type, TagEnum.deploys_units))
		{
			float firstDeploy = TroopConfig.GetFirstDeployInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel);
			// The first-deploy row is considered only when that time is positive. For these times
			// an improvement is a decrease, and the change passed is new minus previous, so 30 s →
			// 25 s passes −5.
			if (firstDeploy > 0f)
			{
				float prevFirstDeploy = (troopLevel <= 1) ? firstDeploy : TroopConfig.GetFirstDeployInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel - 1);
				if (troopLevel <= 1 || prevFirstDeploy - firstDeploy > Mathf.Epsilon)
				{
					ResearchClaimSlotController firstDeploySlot = this.GetSlotController(slotIndex);
					firstDeploySlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_first_deployment_cooldown"), UIMarkup.GetTimeString(prevFirstDeploy, false), firstDeploy - prevFirstDeploy, "icon_action_train_time");
					slotIndex++;
				}
			}
			float deployCooldownInSecondsWithBonuses = TroopConfig.GetDeployCooldownInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel);
			float prevDeployCooldown = (troopLevel <= 1) ? deployCooldownInSecondsWithBonuses : TroopConfig.GetDeployCooldownInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel - 1);
			if (troopLevel <= 1 || prevDeployCooldown - deployCooldownInSecondsWithBonuses > Mathf.Epsilon)
			{
				ResearchClaimSlotController deployCooldownSlot = this.GetSlotController(slotIndex);
				// With no first deploy (firstDeploy ≤ 0), the cooldown uses the plain deployment
				// title; otherwise the "additional" title is used, since the first deploy already
				// has its own row.
				deployCooldownSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc((firstDeploy <= 0f) ? "action_sub_deployment_cooldown" : "action_sub_additional_deployment_cooldown"), UIMarkup.GetTimeString(prevDeployCooldown, false), deployCooldownInSecondsWithBonuses - prevDeployCooldown, "icon_action_train_time");
				slotIndex++;
			}
			TagEnum deployedUnit = TroopConfig.GetDeployedUnitName(type, nation, troopLevel);
			int deployedUnitLevel = TroopConfig.GetDeployedUnitLevel(type, nation, troopLevel);
			string deployedUnitName = TroopConfig.GetDisplayName(deployedUnit, deployedUnitLevel);
			// Above level 1, this row appears only if more units are deployed per use than at the
			// previous level.
			int unitsPerUse = TroopConfig.HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(type, nation, troopLevel);
			int prevUnitsPerUse = (troopLevel <= 1) ? unitsPerUse : TroopConfig.HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(type, nation, troopLevel - 1);
			if (troopLevel <= 1 || unitsPerUse - prevUnitsPerUse > 0)
			{
				ResearchClaimSlotController unitsPerUseSlot = this.GetSlotController(slotIndex);
				unitsPerUseSlot.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_per_deployment"), deployedUnitName), NumericFormatter.ToDelimitedString(prevUnitsPerUse), unitsPerUse - prevUnitsPerUse, "icon_action_wave_size");
				slotIndex++;
			}
			TagEnum prevDeployedUnit = (troopLevel <= 1) ? deployedUnit : TroopConfig.GetDeployedUnitName(type, nation, troopLevel - 1);
			int prevDeployedUnitLevel = (troopLevel <= 1) ? deployedUnitLevel : TroopConfig.GetDeployedUnitLevel(type, nation, troopLevel - 1);
			// The deployed unit's own stats are listed only when its type or level differs from
			// the previous troop level. At level 1 both match, so this block adds nothing there.
			if (deployedUnit != prevDeployedUnit || deployedUnitLevel != prevDeployedUnitLevel)
			{
				// DPS here is damage over attack speed, truncated to int, with no flat bonus and
				// no hybrid rule.
				float deployedDamage = TroopConfig.GetDamageWithBonuses(deployedUnit, deployedUnitLevel);
				float deployedAttackSpeed = TroopConfig.GetAttackSpeed(deployedUnit, deployedUnitLevel);
				int deployedDps = 0;
				if (deployedAttackSpeed > 0f)
				{
					deployedDps = (int)(deployedDamage / deployedAttackSpeed);
				}
				float prevDeployedDamage = (troopLevel <= 1) ? deployedDamage : TroopConfig.GetDamageWithBonuses(prevDeployedUnit, prevDeployedUnitLevel);
				float prevDeployedAttackSpeed = TroopConfig.GetAttackSpeed(prevDeployedUnit, prevDeployedUnitLevel);
				int prevDeployedDps = 0;
				if (prevDeployedAttackSpeed > 0f)
				{
					prevDeployedDps = (int)(prevDeployedDamage / prevDeployedAttackSpeed);
				}
				if (troopLevel <= 1 || deployedDps - prevDeployedDps > 0)
				{
					ResearchClaimSlotController deployedDpsSlot = this.GetSlotController(slotIndex);
					deployedDpsSlot.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_dps"), deployedUnitName), NumericFormatter.ToDelimitedString(prevDeployedDps), deployedDps - prevDeployedDps, "icon_action_dps");
					slotIndex++;
				}
				// Reuses the troop's health variables, whose values were already consumed by the
				// hitpoint row.
				maxHealthWithBonusesAtHome = TroopConfig.GetMaxHealthWithBonusesAtHome(deployedUnit, deployedUnitLevel);
				prevMaxHealth = TroopConfig.GetMaxHealthWithBonusesAtHome(prevDeployedUnit, prevDeployedUnitLevel);
				if (troopLevel <= 1 || maxHealthWithBonusesAtHome - prevMaxHealth > Mathf.Epsilon)
				{
					ResearchClaimSlotController deployedHealthSlot = this.GetSlotController(slotIndex);
					deployedHealthSlot.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_health"), deployedUnitName), NumericFormatter.ToDelimitedString(prevMaxHealth), maxHealthWithBonusesAtHome - prevMaxHealth, "icon_action_hitpoints");
					slotIndex++;
				}
			}
		}
		// Strafing and bombing counts come straight from the level configs. Each row needs a
		// positive count at the new level and, above level 1, a rise over the previous level.
		if (levelConfig.strafingRuns > 0 && (troopLevel <= 1 || levelConfig.strafingRuns - prevLevelConfig.strafingRuns > 0))
		{
			ResearchClaimSlotController strafingSlot = this.GetSlotController(slotIndex);
			strafingSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_strafing_runs"), NumericFormatter.ToDelimitedString(prevLevelConfig.strafingRuns), levelConfig.strafingRuns - prevLevelConfig.strafingRuns, "icon_action_dps");
			slotIndex++;
		}
		if (levelConfig.bombingRuns > 0 && (troopLevel <= 1 || levelConfig.bombingRuns - prevLevelConfig.bombingRuns > 0))
		{
			ResearchClaimSlotController bombingSlot = this.GetSlotController(slotIndex);
			bombingSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_bombing_runs"), NumericFormatter.ToDelimitedString(prevLevelConfig.bombingRuns), levelConfig.bombingRuns - prevLevelConfig.bombingRuns, "icon_action_dps");
			slotIndex++;
		}
		// Air troops get no range row.
		if (!TroopConfig.IsAir(type))
		{
			float attackRadiusWithBonuses = TroopConfig.GetAttackRadiusWithBonuses(type, troopLevel);
			float prevAttackRadius = (troopLevel <= 1) ? attackRadiusWithBonuses : TroopConfig.GetAttackRadiusWithBonuses(type, troopLevel - 1);
			if (troopLevel <= 1 || attackRadiusWithBonuses - prevAttackRadius > Mathf.Epsilon)
			{
				string rangeText;
				if (TroopConfig.IsMeleeRangeDescription(type, troopLevel))
				{
					rangeText = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_melee");
				}
				else
				{
					// Outside the melee case, the value text is the previous radius in default
					// float formatting; the change is passed as a number either way.
					rangeText = prevAttackRadius.ToString();
				}
				ResearchClaimSlotController rangeSlot = this.GetSlotController(slotIndex);
				rangeSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_range"), rangeText, attackRadiusWithBonuses - prevAttackRadius, "icon_action_range");
				slotIndex++;
			}
		}
		int buildCostAmount = levelConfig.buildCostAmount;
		int prevBuildCostAmount = prevLevelConfig.buildCostAmount;
		// Generals get no training-cost row, and a zero cost hides it too. FOOD and GOLD have
		// their own icons; any other cost type falls to the oil icon.
		if (TroopConfig.GetType(type) != TagEnum.general && buildCostAmount > 0 && (troopLevel <= 1 || buildCostAmount - prevBuildCostAmount > 0))
		{
			string costSpriteName;
			if (levelConfig.buildCostType == TagEnum.FOOD)
			{
				costSpriteName = "icon_action_food";
			}
			else if (levelConfig.buildCostType == TagEnum.GOLD)
			{
				costSpriteName = "icon_action_gold";
			}
			else
			{
				costSpriteName = "icon_action_oil";
			}
			ResearchClaimSlotController costSlot = this.GetSlotController(slotIndex);
			costSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_training_cost"), NumericFormatter.ToDelimitedString(prevBuildCostAmount), buildCostAmount - prevBuildCostAmount, costSpriteName);
			slotIndex++;
		}
		// Housing space and training time are skipped for mercenaries and generals.
		if (TroopConfig.GetType(type) != TagEnum.mercenary && TroopConfig.GetType(type) != TagEnum.general)
		{
			int queueCost = TroopConfig.GetQueueCost(type, troopLevel);
			int prevQueueCost = (troopLevel <= 1) ? queueCost : TroopConfig.GetQueueCost(type, troopLevel - 1);
			if (troopLevel <= 1 || queueCost - prevQueueCost > 0)
			{
				string housingTitle;
				// Air troops use a separate air housing title.
				if (TroopConfig.IsAir(type))
				{
					housingTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_air_housing_space");
				}
				else
				{
					housingTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_housing_space");
				}
				ResearchClaimSlotController housingSlot = this.GetSlotController(slotIndex);
				housingSlot.Init(housingTitle, NumericFormatter.ToDelimitedString(prevQueueCost), queueCost - prevQueueCost, "icon_action_housing_space");
				slotIndex++;
			}
			double buildTime = TroopConfig.GetBuildTime(type, troopLevel);
			double prevBuildTime = (troopLevel <= 1) ? buildTime : TroopConfig.GetBuildTime(type, troopLevel - 1);
			// Unlike the deploy times above, this row appears above level 1 when the build time
			// grows.
			if (troopLevel <= 1 || buildTime - prevBuildTime > Mathf.Epsilon)
			{
				ResearchClaimSlotController trainTimeSlot = this.GetSlotController(slotIndex);
				trainTimeSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_train_time"), UIMarkup.GetTimeString(prevBuildTime, false), buildTime - prevBuildTime, "icon_action_train_time");
				slotIndex++;
			}
		}
		// Hides the pooled rows beyond those filled by this call.
		this.CleanupRemainingSlotControllers(slotIndex);
	}

	/// <summary>
	/// Fills the window for a spell, comparing the effects of spellLevel - 1 and spellLevel. For
	/// each effect at the new level, the previous level's effect of the same type fills a shared
	/// set of formatted strings. The switch on the new effect's type then picks which strings
	/// become rows, and effect types not named in the switch add no rows.
	/// </summary>
	public void SetupSpell(TagEnum type, int spellLevel, Action onContinue)
	{
		this.SetupUI(onContinue);
		SpellConfig spellConfig = SpellConfig.Get(type);
		int slotIndex = 0;
		this.troopLabel.text = spellConfig.GetDisplayName();
		this.troopLevelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), spellLevel);
		this.iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(type), false);
		WinMgr.MakePixelPerfectTimesPercent(this.iconSprite, 2f);
		List<SpellEffectConfig> prevEffects = spellConfig.GetSpellLevel(spellLevel - 1).effects;
		List<SpellEffectConfig> nextEffects = spellConfig.GetSpellLevel(spellLevel).effects;
		// These strings live outside the effect loop. An effect with no same-type predecessor
		// reuses whatever the last matched pair left, or empty strings if nothing has matched yet.
		string damageDelta = string.Empty;
		string damageValue = string.Empty;
		string amountDelta = string.Empty;
		string amountValue = string.Empty;
		string convertValue = string.Empty;
		string convertDelta = string.Empty;
		string durationValue = string.Empty;
		string durationDelta = string.Empty;
		string markerDurationValue = string.Empty;
		string markerDurationDelta = string.Empty;
		bool invertDamageBonus = false;
		bool invertAttackSpeed = false;
		string attackSpeedValue = string.Empty;
		string damageBonusValue = string.Empty;
		string damageBonusDelta = string.Empty;
		string attackSpeedDelta = string.Empty;
		string decoyAmountValue = string.Empty;
		string speedValue = string.Empty;
		string speedDelta = string.Empty;
		string decoyAmountDelta = string.Empty;
		string decoyHealthValue = string.Empty;
		string decoyHealthDelta = string.Empty;
		float damageBonus = 0f;
		// All strings are derived from every matched pair, whatever its type; the switch below
		// decides which are used.
		foreach (SpellEffectConfig nextEffect in nextEffects)
		{
			foreach (SpellEffectConfig prevEffect in prevEffects)
			{
				if (nextEffect.type == prevEffect.type)
				{
					damageBonus = SpellConfig.GetDamageBonus(type);
					// The damage bonus is a percentage applied to the amount. With a bonus of 20
					// the factor is (100 + 20) / 100 = 1.2, so amounts 50 → 60 show "60" with a
					// change of 12.
					float prevAmount = prevEffect.amount * ((100f + damageBonus) / 100f);
					float nextAmount = nextEffect.amount * ((100f + damageBonus) / 100f);
					float delta = nextAmount - prevAmount;
					damageValue = NumericFormatter.ToDelimitedString(prevAmount);
					// Changes below 1 become empty text, so fractional or negative changes show no
					// delta.
					damageDelta = ((delta < 1f) ? string.Empty : NumericFormatter.ToDelimitedString(delta));
					delta = nextEffect.amount - prevEffect.amount;
					amountValue = NumericFormatter.ToDelimitedString((double)prevEffect.amount);
					amountDelta = ((delta < 1f) ? string.Empty : NumericFormatter.ToDelimitedString(delta));
					// The convert value adds a flat bonus to the previous amount, but its change
					// is the raw amount difference.
					float convertAmount = prevEffect.amount + SpellConfig.GetConvertBonus(type);
					delta = nextEffect.amount - prevEffect.amount;
					convertValue = NumericFormatter.ToDelimitedString(convertAmount);
					convertDelta = ((delta < 1f) ? string.Empty : NumericFormatter.ToDelimitedString(delta));
					// This duration treats the effect's amount as seconds scaled by the duration
					// bonus percentage. The marker duration below applies the same scaling to the
					// effect's duration field.
					float durationBonus = SpellConfig.GetDurationBonus(type, false);
					float prevDuration = prevEffect.amount * ((100f + durationBonus) / 100f);
					float nextDuration = nextEffect.amount * ((100f + durationBonus) / 100f);
					delta = nextDuration - prevDuration;
					durationValue = UIMarkup.GetTimeString(prevDuration, false);
					durationDelta = ((delta < 1f) ? string.Empty : UIMarkup.GetTimeString(delta, false));
					// Damage and attack-speed bonuses are fractions shown as percents: 0.25 → 0.30
					// gives the value 25 and a change of 5%. Their change text uses the absolute
					// difference, and the invert flag records a fall, so 0.30 → 0.20 shows "10%"
					// with invert set.
					delta = (nextEffect.damageBonus - prevEffect.damageBonus) * 100f;
					damageBonusValue = NumericFormatter.ToDelimitedString((double)(prevEffect.damageBonus * 100f));
					damageBonusDelta = ((Mathf.Abs(delta) < 1f) ? string.Empty : (NumericFormatter.ToDelimitedString((double)Mathf.Abs(delta)) + "%"));
					invertDamageBonus = (delta < 0f);
					delta = (nextEffect.speedBonus - prevEffect.speedBonus) * 100f;
					speedValue = NumericFormatter.ToDelimitedString((double)(prevEffect.speedBonus * 100f));
					// Speed changes are not made absolute, so a decrease leaves the text empty.
					speedDelta = ((delta < 1f) ? string.Empty : NumericFormatter.ToDelimitedString(delta));
					delta = (nextEffect.attackSpeedBonus - prevEffect.attackSpeedBonus) * 100f;
					attackSpeedValue = NumericFormatter.ToDelimitedString((double)(prevEffect.attackSpeedBonus * 100f));
					attackSpeedDelta = ((Mathf.Abs(delta) < 1f) ? string.Empty : (NumericFormatter.ToDelimitedString((double)Mathf.Abs(delta)) + "%"));
					invertAttackSpeed = (delta < 0f);
					durationBonus = SpellConfig.GetDurationBonus(type, false);
					prevDuration = prevEffect.duration * ((100f + durationBonus) / 100f);
					nextDuration = nextEffect.duration * ((100f + durationBonus) / 100f);
					delta = nextDuration - prevDuration;
					markerDurationValue = UIMarkup.GetTimeString(prevDuration, false);
					markerDurationDelta = ((delta < 1f) ? string.Empty : UIMarkup.GetTimeString(delta, false));
					// Decoy figures are computed only for the trade_decoy spell. Health totals
					// come from SpellConfig per spell level rather than from the effects, and
					// changes are shown only when they increase.
					if (type == TagEnum.trade_decoy)
					{
						int prevDecoyHealth = SpellConfig.GetTotalDecoyHealthAmountWithBonus(spellLevel - 1);
						int nextDecoyHealth = SpellConfig.GetTotalDecoyHealthAmountWithBonus(spellLevel);
						int decoyAmountDiff = nextEffect.amount - prevEffect.amount;
						int decoyHealthDiff = nextDecoyHealth - prevDecoyHealth;
						decoyAmountValue = NumericFormatter.ToDelimitedString((double)prevEffect.amount);
						decoyHealthValue = NumericFormatter.ToDelimitedString((double)prevDecoyHealth);
						if (decoyAmountDiff > 0)
						{
							decoyAmountDelta = NumericFormatter.ToDelimitedString((double)decoyAmountDiff);
						}
						else
						{
							decoyAmountDelta = string.Empty;
						}
						if (decoyHealthDiff > 0)
						{
							decoyHealthDelta = NumericFormatter.ToDelimitedString((double)decoyHealthDiff);
						}
						else
						{
							decoyHealthDelta = string.Empty;
						}
					}
				}
			}
			switch (nextEffect.type)
			{
			// Convert effects add three rows: the converted amount, the attack-speed reduction and
			// the extra damage taken, the last two with their invert flags.
			case "convert":
			{
				ResearchClaimSlotController convertSlot = this.GetSlotController(slotIndex);
				convertSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_convert"), convertValue, convertDelta, "icon_action_summons", false);
				slotIndex++;
				ResearchClaimSlotController attackSpeedSlot = this.GetSlotController(slotIndex);
				attackSpeedSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed_reduction"), attackSpeedValue + "%", attackSpeedDelta, "icon_action_damage", invertAttackSpeed);
				slotIndex++;
				ResearchClaimSlotController takesDamageSlot = this.GetSlotController(slotIndex);
				takesDamageSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_takes_damage"), damageBonusValue + "%", damageBonusDelta, "icon_action_damage", invertDamageBonus);
				slotIndex++;
				break;
			}
			case "damage":
			{
				ResearchClaimSlotController damageSlot = this.GetSlotController(slotIndex);
				damageSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage"), damageValue, damageDelta, "icon_action_damage", false);
				slotIndex++;
				break;
			}
			case "empower":
			case "invulnerable":
			case "halt_defender_production":
			case "lockdown":
			{
				ResearchClaimSlotController durationSlot = this.GetSlotController(slotIndex);
				durationSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration"), durationValue, durationDelta, "icon_action_duration", false);
				slotIndex++;
				break;
			}
			case "heal":
			{
				ResearchClaimSlotController healSlot = this.GetSlotController(slotIndex);
				healSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals"), damageValue, damageDelta, "icon_action_heals", false);
				slotIndex++;
				break;
			}
			case "protection":
			{
				ResearchClaimSlotController protectionSlot = this.GetSlotController(slotIndex);
				protectionSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_protection"), damageBonusValue + "%", damageBonusDelta, "icon_action_protection", invertDamageBonus);
				slotIndex++;
				ResearchClaimSlotController durationSlot = this.GetSlotController(slotIndex);
				durationSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration"), durationValue, durationDelta, "icon_action_duration", false);
				slotIndex++;
				break;
			}
			// A heal marker shows the heal row with "%" appended; a trade_decoy marker shows decoy
			// count and decoy health. Both then get a duration row from the marker duration, while
			// other marker types add no rows.
			case "spell_marker":
			{
				TagEnum markerType = nextEffect.markerType;
				if (markerType != TagEnum.heal)
				{
					if (markerType == TagEnum.trade_decoy)
					{
						ResearchClaimSlotController decoyAmountSlot = this.GetSlotController(slotIndex);
						decoyAmountSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_amount"), decoyAmountValue, decoyAmountDelta, "icon_action_wave_size", false);
						slotIndex++;
						ResearchClaimSlotController decoyHealthSlot = this.GetSlotController(slotIndex);
						decoyHealthSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_health"), decoyHealthValue, decoyHealthDelta, "statHealth", false);
						slotIndex++;
					}
				}
				else
				{
					ResearchClaimSlotController healSlot = this.GetSlotController(slotIndex);
					healSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals"), damageValue + "%", damageDelta, "icon_action_heals", false);
					slotIndex++;
				}
				if (nextEffect.markerType == TagEnum.heal || nextEffect.markerType == TagEnum.trade_decoy)
				{
					ResearchClaimSlotController durationSlot = this.GetSlotController(slotIndex);
					durationSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration"), markerDurationValue, markerDurationDelta, "icon_action_duration", false);
					slotIndex++;
				}
				break;
			}
			case "speed_boost":
			{
				ResearchClaimSlotController durationSlot = this.GetSlotController(slotIndex);
				durationSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration"), durationValue, durationDelta, "icon_action_duration", false);
				slotIndex++;
				ResearchClaimSlotController boostSlot = this.GetSlotController(slotIndex);
				boostSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost"), speedValue, speedDelta, "icon_action_boost", false);
				slotIndex++;
				break;
			}
			case "summon":
			{
				ResearchClaimSlotController summonSlot = this.GetSlotController(slotIndex);
				// The summon value joins the previous amount with the description of the summoned
				// troop type.
				summonSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_summons"), amountValue + " " + Tag.GetTagDescription(nextEffect.troopType), amountDelta, "icon_action_summons", false);
				slotIndex++;
				break;
			}
			}
		}
		this.CleanupRemainingSlotControllers(slotIndex);
	}

	/// <summary>
	/// Fills the window for a coalition helper, pairing troop amounts and levels, boost effects and
	/// embassy costs between coalitionLevel - 1 and coalitionLevel. The work shares the one
	/// slotIndex sequence, so rows appear in that order.
	/// </summary>
	public void SetupCoalition(TagEnum type, int coalitionLevel, Action onContinue)
	{
		this.SetupUI(onContinue);
		EntityConfig entityConfig = EntityConfig.Get(type);
		CoalitionHelperConfig coalitionHelperConfig = entityConfig.coalitionHelperConfig;
		this.troopLabel.text = entityConfig.GetDisplayName(null);
		this.troopLevelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), coalitionLevel);
		this.iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(type), false);
		WinMgr.MakePixelPerfectTimesPercent(this.iconSprite, 2f);
		int slotIndex = 0;
		List<CoalitionTroopConfig> coalitionTroops = coalitionHelperConfig.GetCoalitionTroops(coalitionLevel);
		List<CoalitionTroopConfig> prevCoalitionTroops = coalitionHelperConfig.GetCoalitionTroops(coalitionLevel - 1);
		// Troops are paired by type, and names use the previous level's troop level. Only
		// increases create rows: amount 3 → 5 shows "3" with +2. A troop present at only one level
		// produces nothing.
		foreach (CoalitionTroopConfig coalitionTroopPre in prevCoalitionTroops)
		{
			foreach (CoalitionTroopConfig coalitionTroopPost in coalitionTroops)
			{
				if (coalitionTroopPost.type == coalitionTroopPre.type)
				{
					string troopName = TroopConfig.GetDisplayName(coalitionTroopPre.type, coalitionTroopPre.level);
					int amount = coalitionTroopPre.amount;
					int nextAmount = coalitionTroopPost.amount;
					int amountDelta = nextAmount - amount;
					if (amountDelta > 0)
					{
						ResearchClaimSlotController amountSlot = this.GetSlotController(slotIndex);
						amountSlot.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_amount_title"), troopName), NumericFormatter.ToDelimitedString(amount), amountDelta, "icon_action_wave_size");
						slotIndex++;
					}
					int prevTroopLevel = coalitionTroopPre.level;
					int nextTroopLevel = coalitionTroopPost.level;
					int levelDelta = nextTroopLevel - prevTroopLevel;
					if (levelDelta > 0)
					{
						ResearchClaimSlotController levelSlot = this.GetSlotController(slotIndex);
						levelSlot.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_level_title"), troopName), NumericFormatter.ToDelimitedString(prevTroopLevel), levelDelta, "icon_action_boost_amount");
						slotIndex++;
					}
				}
			}
		}
		List<BoostEffectConfig> prevEffects = coalitionHelperConfig.GetEffects(coalitionLevel - 1);
		List<BoostEffectConfig> nextEffects = coalitionHelperConfig.GetEffects(coalitionLevel);
		foreach (BoostEffectConfig boostEffectConfigPost in nextEffects)
		{
			foreach (BoostEffectConfig boostEffectConfigPre in prevEffects)
			{
				// Effects whose new-level shouldShow is false are skipped. Every other matched
				// pair produces a row, even when the boosted amount is unchanged.
				if (boostEffectConfigPost.shouldShow)
				{
					if (boostEffectConfigPost.type == boostEffectConfigPre.type)
					{
						string valueText;
						string deltaText;
						// The percent format is chosen by the previous level's effect, and both
						// value and change get a "%" suffix.
						if (boostEffectConfigPre.isPercent)
						{
							valueText = NumericFormatter.ToDelimitedString(boostEffectConfigPre.GetCoalitionBoostedAmount(Main.GetInstance().pm)) + "%";
							deltaText = NumericFormatter.ToDelimitedString(boostEffectConfigPost.GetCoalitionBoostedAmount(Main.GetInstance().pm) - boostEffectConfigPre.GetCoalitionBoostedAmount(Main.GetInstance().pm)) + "%";
						}
						else
						{
							valueText = NumericFormatter.ToDelimitedString((double)boostEffectConfigPre.GetCoalitionBoostedAmount(Main.GetInstance().pm));
							deltaText = NumericFormatter.ToDelimitedString((double)(boostEffectConfigPost.GetCoalitionBoostedAmount(Main.GetInstance().pm) - boostEffectConfigPre.GetCoalitionBoostedAmount(Main.GetInstance().pm)));
						}
						ResearchClaimSlotController effectSlot = this.GetSlotController(slotIndex);
						effectSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(boostEffectConfigPost.effectTitle), valueText, deltaText, boostEffectConfigPost.effectSpriteID, false);
						slotIndex++;
					}
				}
			}
		}
		// Cost rows need an embassy entity and a recipe named for this helper; without either, no
		// cost rows are added.
		EntityController embassy = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		if (embassy != null)
		{
			string coalitionRecipeName = Util.GetCoalitionRecipeName(type);
			RecipeConfig recipe = embassy.GetRecipe(coalitionRecipeName);
			if (recipe != null)
			{
				List<DeltaConfig> prevInputs = recipe.GetInputs(coalitionLevel - 1);
				List<DeltaConfig> nextInputs = recipe.GetInputs(coalitionLevel);
				foreach (DeltaConfig preDelta in prevInputs)
				{
					foreach (DeltaConfig postDelta in nextInputs)
					{
						// Inputs are paired by tag, and each pair adds a row even when the cost
						// stayed the same. The title key and icon name are both built from the tag
						// string.
						if (preDelta.tag == postDelta.tag)
						{
							int prevAmount = preDelta.GetAmount();
							int costDelta = postDelta.GetAmount() - prevAmount;
							ResearchClaimSlotController costSlot = this.GetSlotController(slotIndex);
							costSlot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(Tag.GetStringFromTag(preDelta.tag) + "_cost_title"), NumericFormatter.ToDelimitedString(prevAmount), costDelta, "icon_action_" + Tag.GetStringFromTag(preDelta.tag));
							slotIndex++;
						}
					}
				}
			}
		}
		this.CleanupRemainingSlotControllers(slotIndex);
	}

	/// <summary>
	/// Fills the library reveal for a finished tech without touching the stat slots. The title is
	/// the tech's display name followed by the completion text. The description joins the
	/// discovered text, the green markup, the formatted description and a period, and the level is
	/// taken from the tech id.
	/// </summary>
	public void SetupLibraryTech(TechConfig tech, Action onContinue)
	{
		this.SetupLibraryUI(onContinue);
		this.techLabel.text = tech.GetDisplayName() + Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_title");
		this.techSprite.SetUISpriteNameUsingXmlId(tech.GetName(), false);
		string discoveredText = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_discovered"), tech.GetDisplayName());
		this.descriptionLabel.text = discoveredText + UIMarkup.greenColor + tech.GetFormattedDescriptionText() + ".";
		int levelFromTechID = Util.GetLevelFromTechID(tech.id);
		this.techLevelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), levelFromTechID);
	}

	/// <summary>
	/// Returns the slot at index, activated. When the pool is too short, the template is cloned
	/// under statGrid and added. Callers pass 0, 1, 2… in sequence, so index never exceeds the pool
	/// size and at most one clone is made per call. Clones stay in the pool for later Setup calls.
	/// </summary>
	private ResearchClaimSlotController GetSlotController(int index)
	{
		if (index >= this.statSlots.Count)
		{
			GameObject slotObject = NGUITools.AddChild(this.statGrid.gameObject, this.statSlot.gameObject);
			ResearchClaimSlotController slotController = slotObject.GetComponent<ResearchClaimSlotController>();
			this.statSlots.Add(slotController);
		}
		this.statSlots[index].gameObject.SetActive(true);
		return this.statSlots[index];
	}

	/// <summary>
	/// Flags the grid and its centering for reposition, then hides every pooled row from index on.
	/// For example, after a claim that used 7 rows, one using 4 hides rows 4 to 6 but keeps them
	/// for reuse.
	/// </summary>
	private void CleanupRemainingSlotControllers(int index)
	{
		this.statGrid.repositionNow = true;
		this.statGridCenter.repositionNow = true;
		while (index < this.statSlots.Count)
		{
			this.statSlots[index].gameObject.SetActive(false);
			index++;
		}
	}

	/// <summary>
	/// Shown only when a reveal ends, or is skipped, with no continue callback; clicking it closes
	/// the window.
	/// </summary>
	public GameObject closeButton;

	public UILabel closeButtonLabel;

	public UILabel troopLabel;

	public UILabel troopLevelLabel;

	public UILabel subtitleLabel;

	/// <summary>
	/// Receives the taps that skip a reveal or invoke the continue callback.
	/// </summary>
	public GameObject inputCollider;

	/// <summary>
	/// Only one of this and libraryAnimationController is active at a time, set by SetupUI or
	/// SetupLibraryUI.
	/// </summary>
	public GameObject animationContainer;

	public UIGrid statGrid;

	public UICenterChildren statGridCenter;

	/// <summary>
	/// Template row, cloned by GetSlotController and also used itself as slot 0.
	/// </summary>
	public ResearchClaimSlotController statSlot;

	public UISprite iconSprite;

	public Animation researchAnim;

	public GameObject libraryAnimationController;

	public UISprite techSprite;

	public UILabel techLabel;

	public UILabel techLevelLabel;

	public UILabel continueLabel;

	public GameObject descriptionWinContainer;

	public GameObject descriptionWin;

	public UILabel descriptionLabel;

	public Animation libraryClaimAnim;

	/// <summary>
	/// Pool of stat rows in display order, created by Init and grown by GetSlotController.
	/// </summary>
	private List<ResearchClaimSlotController> statSlots;

	/// <summary>
	/// Continue callback set by SetupUI, SetupLibraryUI or AddOnContinue. Whether it is null
	/// decides between the close button and the subtitle once a reveal ends.
	/// </summary>
	private Action onClick;
}
