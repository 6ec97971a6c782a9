/*
 * Runs the achievement window: it builds one slot row per achievement once, refreshes all rows
 * whenever the window is enabled, scrolls to the first row with a claim button, and blocks closing
 * while a claim animation plays. Init starts _Init on Main's coroutine runner. _Init waits for
 * AchievementMgr.instance, clones the hidden template slot under the grid, and sets
 * m_isInitialized only if every step succeeds. OnEnable registers the window with WinMgr and, once
 * it is initialized, starts _UpdateUI on this object. Slot rows call LockDuringAnimation after a
 * claim; a close requested in the meantime is held in m_requestedClose and carried out by
 * AllowClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementWinController : MonoBehaviour
{
	public GameObject achievementSlotContainer = null;
	public GameObject achievementSlot = null;
	public UILabel titleLabel;
	public UILabel titleTwo;
	public UILabel completedTitleLabel;
	public UILabel completedLabel;
	public UILabel socialLabel;
	public GameObject socialButton;
	public UILabel socialButtonLabel;
	public GameObject gamecenterObj;
	public GameObject googleObj;
	public GameObject bottomSocial;
	public UISprite backgroundSprite;
	public UISprite scrollBacking;
	public UISprite scrollFront;
	public UILabel offerButtonLabel;
	public GameObject offerButton;
	public UISprite backgroundFrame;

	private bool m_isInitialized = false;
	private bool m_isInitializing = false;

	//Backend doesn't process window opens and closes while animating, so need to make sure to unlock if close was requested.
	private bool m_requestedClose = false;

	const float animationLength = 1.7f; //averagedLengthOfAnimation based on manual timing.

	/// <summary>
	/// Filled in grid order by _Init; a slot's index in this list is used as its row position when
	/// scrolling.
	/// </summary>
	List<AchievementSlotController> m_slotControllers = new List<AchievementSlotController>();

	/// <summary>
	/// Cleared by LockDuringAnimation and set again by AllowClose once animationLength seconds have
	/// passed.
	/// </summary>
	private bool m_allowClose = true;

	public bool IsInitialized()
	{
		return this.m_isInitialized;
	}

	public bool IsInitializing()
	{
		return this.m_isInitializing;
	}

	/// <summary>
	/// Only clears the flag; a running _Init still goes on and can still set m_isInitialized.
	/// </summary>
	public void CancelInitializing()
	{
		this.m_isInitializing = false;
	}

	public void Init()
	{
		this.m_isInitializing = true;
        // Runs on Main instead of this object, so deactivating this window does not stop the
        // coroutine.
        Main.GetInstance().StartCoroutine(_Init());
	}

	private IEnumerator _Init()
	{
        // Yields one frame at a time until the achievement manager exists.
        while (AchievementMgr.instance == null)
        {
            yield return 0;
        }

		// Any exception is logged and leaves m_isInitialized false, with m_isInitializing still
		// true, so OnEnable will not refresh the rows.
		try {
			
			UIScrollView scrollView = this.achievementSlotContainer.GetComponent<UIGrid>().transform.parent.gameObject.GetComponent<UIScrollView>();
			scrollView.ResetPosition();
			titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("achievement_title_label");
			titleTwo.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("quest_goals");
			completedTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("achievement_completed_title_label");

			// Hides the template so only the cloned rows appear in the grid.
			NGUITools.SetActive(this.achievementSlot, false);

			foreach (Achievement a in AchievementMgr.instance.achievements)
			{
				GameObject slot = NGUITools.AddChild(this.achievementSlotContainer, this.achievementSlot);
				slot.name = a.GetConfig().name.ToString();
				slot.GetComponent<AchievementSlotController>().init(a, this);

				m_slotControllers.Add(slot.GetComponent<AchievementSlotController>());

				NGUITools.SetActive(slot, true);
				// Repositions the grid after each row is added.
				this.achievementSlotContainer.GetComponent<UIGrid>().Reposition();
			}

			UIEventListener.Get(socialButton).onClick = delegate(GameObject go) {
                SocialNetworkMgr.instance.ShowAchievements();
			};

			UIEventListener.Get(offerButton).onClick = delegate(GameObject go) {
				WinMgr.GetInstance().OpenOfferWall();
			};

			// The Google Play text for the social row is always used here, and the Game Center
			// object is hidden.
			socialLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("achievement_social_label_android");
			socialButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("achievement_social_button_label_android");
			googleObj.SetActive (true);
			gamecenterObj.SetActive (false);

			scrollView.ResetPosition();

			this.m_isInitialized = true;
		} catch (Exception e) {
			DBG.Log(e.Message, DBG.LogSeverity.SEVERE);
		}
	}

	/// <summary>
	/// Registers with WinMgr even before initialization; rows are refreshed only after _Init has
	/// finished.
	/// </summary>
	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(this.gameObject);

		if (!this.m_isInitialized)
		{
			return;
		}

		UpdateUI();
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
	}

	private void UpdateUI()
	{
        // Runs as a coroutine so _UpdateUI can wait a frame before touching the rows.
        this.StartCoroutine(_UpdateUI());
	}

	public void LockDuringAnimation()
	{
		this.m_allowClose = false;

		// Closing is allowed again after a fixed delay, not on an animation event.
		Util.WaitSeconds(AchievementWinController.animationLength, delegate {
			this.AllowClose();
		}, null);
	}

	public bool CanClose()
	{
		return this.m_allowClose;
	}

	/// <summary>
	/// Only records the request; the close itself happens in AllowClose.
	/// </summary>
	public void RequestClose()
	{
		this.m_requestedClose = true;
	}

	public void AllowClose()
	{
		this.m_allowClose = true;

		// Carries out a close that was requested while locked, then clears the request so it is
		// not repeated.
		if (this.m_requestedClose)
		{
			WinMgr.GetInstance().HideAchieveGoalsWin();
			this.m_requestedClose = false;
		}
	}

	public IEnumerator _UpdateUI() {
		// Waits one frame before refreshing.
		yield return 0;

		try {
			this.completedLabel.text = AchievementMgr.instance.GetNumCompleted().ToString() + "/" + AchievementMgr.instance.GetTotalAvailable();
			float scrollDepth = 0;
			bool foundClaimable = false;
			// Assumes three rows are visible. With fewer than three slots there is nothing to
			// scroll, so the clamp below keeps the top position.
			float scrollMax = Mathf.Max(0, (m_slotControllers.Count-3)*this.achievementSlotContainer.GetComponent<UIGrid>().cellHeight);
			foreach (AchievementSlotController slotCon in m_slotControllers)
			{
				slotCon.UpdateUI();
				if (slotCon.claimButton.activeSelf || slotCon.claimOilButton.activeSelf)
				{
					// Scrolls to the first claimable slot, index 0 included.
					if (!foundClaimable)
					{				
						foundClaimable = true;
						// The scroll depth is the row index times the cell height, e.g. the fifth
						// slot (index 4) at a cell height of 100 gives 400 before clamping.
						scrollDepth = m_slotControllers.IndexOf(slotCon)*this.achievementSlotContainer.GetComponent<UIGrid>().cellHeight;
					}
				}
			}

			// Clamps so the last rows do not scroll above the view; e.g. index 7 of 8 slots gives
			// 700, which is clamped to 500.
			if (scrollDepth > scrollMax)
			{
				scrollDepth = scrollMax;
			}
				
			// When we set scroll position, it now depends on the transform's active state
			if(this.gameObject.activeSelf)
			{
				// Resets to the top and repositions the grid before moving, so the move is
				// measured from the first row.
				UIScrollView scrollView = this.achievementSlotContainer.GetComponent<UIGrid>().transform.parent.gameObject.GetComponent<UIScrollView>();
				scrollView.ResetPosition();
				this.achievementSlotContainer.GetComponent<UIGrid>().Reposition();
				scrollView.MoveRelative(new Vector3(0,scrollDepth,0));
			}

			// Also refreshes laypWin through WinMgr, inside the same try, so an error there is
			// logged as well.
			WinMgr.GetInstance().laypWin.UpdateUI();
		} catch (Exception e) {
			DBG.Log(e.Message, DBG.LogSeverity.SEVERE);
		}
	}
}
