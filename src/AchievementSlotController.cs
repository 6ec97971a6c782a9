/*
 * Shows one achievement as a row: its title, the current tier's description, up to three stars for
 * completed tiers, the reward amounts, and either a progress bar or a claim button. init stores
 * the achievement, sets the fixed labels and wires two claim buttons. Both buttons claim the
 * current tier's reward, refresh the row, save player state and ask the owning window to block
 * closing during the claim animation. UpdateUI picks one of three layouts: claimable, in progress,
 * or fully complete.
 */
using UnityEngine;

public class AchievementSlotController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descLabel;
	public GameObject m_progressBar;
	public UILabel[] rewardLabels;
	public UISprite rewardBackSprite;
	public UILabel completeLabel;
	public UILabel rewardTitleLabel;
	public UILabel claimLabel;
	public UILabel claimOilLabel;
	public UISprite[] starSprites;
	public GameObject claimButton;
	public GameObject claimOilButton;

    /// <summary>
    /// Set in init; every refresh reads the current tier through it.
    /// </summary>
    public Achievement Achievement { get; private set; }

	/// <summary>
	/// Both claim buttons get the same handler body; ShowClaimButton decides which one is visible.
	/// </summary>
	public void init(Achievement ach, AchievementWinController winCon)
	{
		Achievement = ach;

		completeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_completed_label");
		rewardTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_reward_label");
		claimLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_claim_label");
		claimOilLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("achievement_claim_label");

		titleLabel.text = ach.GetDisplayTitle();
		UIEventListener.Get(claimButton).onClick = delegate(GameObject go)
		{
			AudioMgr.Play(TagEnum.ui_claim_achievement);
			DBG.AddEventHistory("claim_achievement");

			// UpdateUI runs after the claim, so the row shows whatever tier the achievement
			// reports as current afterwards.
			this.Achievement.GetCurrentTier().ClaimReward();

			UpdateUI();

			// We should only save after you complete a tier
			Main.GetInstance().SavePlayerState();
			winCon.LockDuringAnimation();
		};

		UIEventListener.Get(claimOilButton).onClick = delegate(GameObject go)
		{
			AudioMgr.Play(TagEnum.ui_claim_achievement);
			DBG.AddEventHistory("claim_achievement");
			
			this.Achievement.GetCurrentTier().ClaimReward();
			
			UpdateUI();

			// We should only save after you complete a tier
			Main.GetInstance().SavePlayerState();
			winCon.LockDuringAnimation();
		};

		UpdateUI();
	}

	public void UpdateUI()
	{
		descLabel.text = this.Achievement.GetCurrentTier().GetDescription();

		int tiersComplete = this.Achievement.GetNumTiersCompleted ();
		// Needs at least three entries in starSprites. For example, two completed tiers show stars
		// 0 and 1 and hide star 2.
		for (int i = 0; i < 3; ++i) {
			if (i < tiersComplete) {
				starSprites [i].gameObject.SetActive (true);
			} else {
				starSprites [i].gameObject.SetActive (false);
			}
		}

		// The complete layout is used only when three tiers are done and the current tier has no
		// reward left to claim. A third tier that is completed but unclaimed still shows its
		// rewards and the claim button.
		if (tiersComplete < 3 || this.Achievement.GetCurrentTier().CanClaimReward())
		{
			int index = 0;
			// Fills labels in order from index 0, so rewardLabels needs at least as many entries
			// as the tier has rewards.
			foreach (DeltaConfig delta in this.Achievement.GetCurrentTier().GetRewards())
			{
				rewardLabels[index].text = NumericFormatter.ToDelimitedString(delta.GetAmount()) + UIMarkup.GetResourceTextIcon(delta.tag);
				rewardLabels[index].gameObject.SetActive(true);
				++index;
			}

			if (this.Achievement.GetCurrentTier().CanClaimReward())
			{
				this.m_progressBar.SetActive(false);
				ShowClaimButton();
			}
			else
			{
				HideClaimButton();

				if (!m_progressBar.activeSelf)
				{
					this.m_progressBar.SetActive(true);
				}
				UpdateProgressBar();
			}

			this.rewardBackSprite.gameObject.SetActive(true);
			this.rewardTitleLabel.gameObject.SetActive(true);
			this.completeLabel.gameObject.SetActive(false);
		}
		else
		{
			foreach (UILabel rew in rewardLabels)
			{
				rew.gameObject.SetActive(false);
			}
			HideClaimButton();

			this.m_progressBar.SetActive(false);
			this.completeLabel.gameObject.SetActive(true);
			this.rewardTitleLabel.gameObject.SetActive(false);
			this.rewardBackSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows current/total with grouped digits and sets the slider to their ratio, e.g. 250 of 1000
	/// gives 0.25. The float casts make the division fractional instead of integer.
	/// </summary>
	public void UpdateProgressBar()
	{
		m_progressBar.transform.Find("ProgressLabel").GetComponent<UILabel>().text = NumericFormatter.ToDelimitedString(this.Achievement.GetCurrentTier().GetCurrentAmount()) 
			+ "/" + NumericFormatter.ToDelimitedString(this.Achievement.GetCurrentTier().GetTotalAmount());
		
		m_progressBar.GetComponent<UISlider>().value = (float)this.Achievement.GetCurrentTier().GetCurrentAmount() / (float)this.Achievement.GetCurrentTier().GetTotalAmount();
	}

	/// <summary>
	/// Exactly one of the two claim buttons is shown, chosen by Util.ShouldShowOil. The window
	/// controller checks activeSelf on both to find claimable rows.
	/// </summary>
	private void ShowClaimButton()
	{
		if (Util.ShouldShowOil())
		{
			claimButton.SetActive(false);
			claimOilButton.SetActive(true);
		}
		else
		{
			claimButton.SetActive(true);
			claimOilButton.SetActive(false);
		}
	}

	private void HideClaimButton()
	{
		claimButton.SetActive(false);
		claimOilButton.SetActive(false);
	}
}
