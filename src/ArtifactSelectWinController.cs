/*
 * Runs the window where the player picks an artifact for a museum slot or clears the slot. Show
 * stores the slot's current artifact, category, wing and completion callback, and GetArtifacts
 * turns them into a sorted candidate list. That list feeds the infinite scroller, the default
 * selection and the select button's look, and each scroller cell receives its artifact and this
 * controller. The select button leads to ChooseArtifact, which sends an assign or unassign request
 * and, on success, hides the window and hands the result to the callback. Init must run before
 * Show, because it wires the buttons and creates the scroller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ArtifactSelectWinController : MonoBehaviour
{
	#region Inspector Variables
	
	public GameObject closeButton;
	public UILabel titleLabel;
	public GameObject artifactGrid;
	public GameObject artifactSlot; 
	public GameObject selectButton;	
	public UILabel selectLabel;	
	public UISprite curtainLeft;
	public UISprite curtainRight;
	public MuseumExhibitionBuffsWinController buffsWin;

	#endregion

	#region Member Variables

	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	private int bufferSize = 6;
	public double cellWidth = 485;
	private ArtifactCategory m_category;
	private Artifact m_selectedArtifact;
	private Artifact m_originalArtifact;
	private MuseumWing m_museumWing;
	/// <summary>
	/// Set while an assign or unassign request is pending. The select click handler returns early
	/// while it is true, and the request callback clears it whether or not the request succeeded.
	/// </summary>
	private bool m_requestInFlight;
	private System.Action<Artifact> m_onComplete;

	#endregion

	#region Init

	public void Init()
	{
		// The slot object is reparented and hidden, because it is only handed to infScroller.Init
		// below as the cell object.
		Util.Parent(artifactSlot, gameObject);
		NGUITools.SetActive(artifactSlot, false);
		
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifacts");
		selectLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_select");
		m_requestInFlight = false;

		UIEventListener.Get(closeButton).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_swap_close_click");
			WinMgr.GetInstance().HideArtifactSelectWin();
		};

		UIEventListener.Get(selectButton).onClick = (go) =>
		{
			DBG.AddEventHistory("artifact_swap_select_click");

			if(m_requestInFlight)
			{
				return;
			}

			// If do not have a new artifact, then confirm unassignment
			if(m_selectedArtifact == null)
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_artifact_title");
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_artifact_body"), m_originalArtifact.displayName);

				// With no selection, which is the default whenever the unassign entry exists, this
				// popup names the slot's current artifact and runs ChooseArtifact only if
				// confirmed.
				WinMgr.GetInstance().ShowYesNoPopup(title, body, ChooseArtifact);
			}
			else
			{
				ChooseArtifact();
			}
		};
		
		buffsWin.Init();
		InitInfScroller();
	}

	private void InitInfScroller()
	{
		// Each time a cell becomes active the candidate list is rebuilt and indexed. The index
		// therefore follows GetArtifacts' order, including the null unassign entry at 0 when there
		// is an original artifact.
		infScroller.OnCellActivated = (index, cellObj) =>
		{
			var artifacts = GetArtifacts();
			ArtifactSelectSlotController slotController = cellObj.GetComponent<ArtifactSelectSlotController>();
			slotController.Init(artifacts[index], this);	
		};

		var artifacts = GetArtifacts();
		infScroller.Init(artifactGrid, artifactSlot, bufferSize, artifacts.Count, "artifactSelect", cellWidth);
	}
	#endregion		
	
	public void Show(Artifact original, ArtifactCategory category, MuseumWing museumWing, System.Action<Artifact> onComplete)
	{
		// These fields must be set before GetArtifacts below, since it reads the category, the
		// wing and the original artifact.
		m_originalArtifact = original;
		m_category = category;
		m_museumWing = museumWing;
		m_onComplete = onComplete;

		var artifacts = GetArtifacts();
		infScroller.SetNumTotalCells(artifacts.Count);
		// The full scroller refresh runs in the callback given to Util.WaitForUI, while
		// UpdateArtifacts, reached through SetSelected next, calls Update(false) directly.
		Util.WaitForUI(() =>
		{
			infScroller.Update(true);
        });

		// Set the default artifact to be the first result, if any, and update
		SetSelected(artifacts.Count > 0 ? artifacts[0] : null);

        //show some celebration of any upgraded artifacts
        if (Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
        {
            //gets any upgraded artifacts in relevant category and wing and shows the UpgradeArtifactAnimWin
            List<Artifact> upgraded = new List<Artifact>();
            // Only entries in the current candidate list are checked, and the null unassign entry
            // is skipped by the null test.
            foreach (Artifact a in artifacts)
            {
                if (a != null && Main.GetInstance().pm.sm.GetUpgradedArtifacts().Contains(a.id))
                {
                    upgraded.Add(a);
                }
            }
            if (upgraded.Count > 0)
            {
                WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(upgraded, false);
            }
        }
	}

	/// <summary>
	/// Fetches the assignable artifacts for the stored category and wing across all regions, then
	/// sorts them by rank, highest first, with ties broken by level, highest first. Rank is quality
	/// as an int, plus one while upgrading. For example, an upgrading quality-2 artifact ranks 3
	/// and ties with a non-upgrading quality-3 one, so the higher level comes first. Every refresh
	/// calls this again, so each caller sees current data.
	/// </summary>
	private List<Artifact> GetArtifacts()
	{
		var artifacts = Main.GetInstance().pm.sm.GetAssignableArtifacts(m_category, ArtifactRegion.ALL, m_museumWing);
		artifacts.Sort((Artifact x, Artifact y)=> {
            // y's rank is compared with x's, so CompareTo gives descending order.
            int qy = (int)y.quality;
			if(y.IsUpgrading())
			{
				qy++;
			}
			int qx = (int)x.quality;
			if(x.IsUpgrading())
			{
				qx++;
			}
			int q = qy.CompareTo(qx);
            if (q == 0)
            {//check level
                q = y.level.CompareTo(x.level);
            }
            return q;
		});	

		// If registering an artifact, also add option to unassign
		if(m_originalArtifact != null)
		{
			// The null entry stands for unassigning and always sits first. Show therefore selects
			// it by default when the slot already holds an artifact.
			artifacts.Insert(0, null);
		}
		return artifacts;
	}
	
	public void UpdateArtifacts()
	{
		var artifacts = GetArtifacts();
		infScroller.SetNumTotalCells(artifacts.Count);
		infScroller.Update(false);
	}
	
	public Artifact GetSelected()
	{
		return m_selectedArtifact;
	}
	
	public void SetSelected(Artifact artifact)
	{
		m_selectedArtifact = artifact;
		UpdateArtifacts();
		UpdateSelectButton();
	}

	/// <summary>
	/// Only the sprites change: green when the list has any entry, the unassign entry included, and
	/// the dead sprite otherwise. The click handler is left in place either way.
	/// </summary>
	private void UpdateSelectButton()
	{
		var artifacts = GetArtifacts();
		if(artifacts.Count > 0)
		{
			selectButton.GetComponent<UIButton>().normalSprite = "ButtonGreen";
			selectButton.GetComponent<UIButton>().hoverSprite = "ButtonGreen";
			selectButton.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
		}
		else
		{
			selectButton.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
			selectButton.GetComponent<UIButton>().hoverSprite = "ButtonDEAD";
			selectButton.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";
		}
	}

	/// <summary>
	/// An upgrading artifact or a legendary duplicate of the original is refused with a message and
	/// sends no request. Otherwise an assign request swaps the selection in for the original, or,
	/// with no selection, an unassign request clears the original.
	/// </summary>
	private void ChooseArtifact()
	{
		if(m_selectedArtifact != null)
		{
            if (m_selectedArtifact.IsUpgrading())
            {
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_select_confirm_upgrading"), m_selectedArtifact.displayName));
                return;
            }
            else if (Util.IsLegendaryDuplicate(m_selectedArtifact, m_originalArtifact))
            {
                GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_no_duplicates_equip"), m_selectedArtifact.displayName));
                return;
            }

			// The flag and the saving animation are set before the request, so repeat clicks are
			// ignored until the callback clears both.
			m_requestInFlight = true;
			WinMgr.GetInstance().ShowSavingAnimation();
			// The completion handler logs, hides the window and reports the selection only on
			// success.
			Main.GetInstance().pm.sm.AssignArtifact(m_selectedArtifact, m_originalArtifact, (bool success)=>
			{
                WinMgr.GetInstance().HideSavingAnimation();
                m_requestInFlight = false;

                if (success)
                {
                    if (m_originalArtifact != null)
                    {
                        Analytics.GetEvent<MuseumEquipEvent>().Unequip(m_originalArtifact);
                    }
                    Analytics.GetEvent<MuseumEquipEvent>().Equip(m_selectedArtifact);
                    WinMgr.GetInstance().HideArtifactSelectWin();

                    if (m_onComplete != null)
                    {
                        m_onComplete(m_selectedArtifact);
                    }
                }
            }, true);
		}
		else
		{
			// Unassign
			m_requestInFlight = true;
			WinMgr.GetInstance().ShowSavingAnimation();
            Main.GetInstance().pm.sm.UnassignArtifact(m_originalArtifact, (bool success)=>
            {
                WinMgr.GetInstance().HideSavingAnimation();
                m_requestInFlight = false;

                // On unassign the windows close and m_onComplete runs with a null selection only on
                // success.
                if (success)
                {
                    // Unlike the assign path, success here also hides the artifact window.
                    Analytics.GetEvent<MuseumEquipEvent>().Unequip(m_originalArtifact);
                    WinMgr.GetInstance().HideArtifactSelectWin();
                    WinMgr.GetInstance().HideArtifactWin();

                    if (m_onComplete != null)
                    {
                        m_onComplete(m_selectedArtifact);
                    }
                }
            });
        }
	}

	public void ShowBuff(Artifact artifact)
	{
		buffsWin.gameObject.SetActive(true);
		buffsWin.Show(artifact);
	}
	
	#region Lifecycle
	
	/// <summary>
	/// The window registers itself with WinMgr's opened-window list while active and removes itself
	/// on disable.
	/// </summary>
	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
	
	#endregion Lifecycle
}
