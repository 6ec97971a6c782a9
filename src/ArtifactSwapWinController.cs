/*
 * Runs the window that places one chosen artifact into one of up to two exhibit slots for a museum
 * wing and category. Show displays the chosen artifact, and it sets the curtain color and the war
 * container by wing. It then fills both exhibit slots from the museum entity's active artifacts.
 * ChooseArtifact takes the artifact being replaced and sends an assign request that swaps the
 * chosen one in. On success the window closes and the completion callback gets the chosen
 * artifact.
 */
using System;
using UnityEngine;

public class ArtifactSwapWinController : MonoBehaviour
{
	/// <summary>
	/// Curtain tints are set in the inspector: the peace wing uses one, and every other wing uses
	/// the war tint.
	/// </summary>
	[Serializable]
	private class ColorSet
	{
		public Color wwCurtainColor = Color.white;
		public Color peaceCurtainColor = Color.white;
	}

	#region Inspector Variables
	
	public GameObject closeButton;
	public UILabel titleLabel;
	public ArtifactInventorySlotController originalArtifact;
	public MuseumExhibitSlotController firstExhibit;
	public MuseumExhibitSlotController secondExhibit;
	public UISprite curtainLeft;
	[SerializeField]
	private ColorSet m_curtainColorSet;
	public MuseumExhibitionBuffsWinController buffsWin;
	public GameObject wwContainer;
	
	#endregion

	private Artifact m_selectedArtifact;
	private ArtifactCategory m_category;
	/// <summary>
	/// Blocks a second ChooseArtifact while an assign request is pending, and the request callback
	/// clears it on success or failure.
	/// </summary>
	private bool m_requestInFlight;
	private System.Action<Artifact> m_onComplete;

	#region Init
	
	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifacts");
		m_requestInFlight = false;
	
		firstExhibit.Init();
		secondExhibit.Init();		
		buffsWin.Init();
		
		UIEventListener.Get(closeButton).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_swap_close_click");
			WinMgr.GetInstance().HideArtifactSwapWin();
		};
	}
	#endregion	
	
	
	public void Show(Artifact original, ArtifactCategory category, MuseumWing museumWing, System.Action<Artifact> onComplete)
	{
		m_category = category;
		m_onComplete = onComplete;
		// The artifact being placed is held for the whole window, and ChooseArtifact only supplies
		// the one it replaces.
		m_selectedArtifact = original;
		
		wwContainer.SetActive(museumWing == MuseumWing.WAR);
		originalArtifact.Init(original, false, this);
		if (museumWing == MuseumWing.PEACE)
		{
			curtainLeft.color = m_curtainColorSet.peaceCurtainColor;
		}
		else
		{
			curtainLeft.color = m_curtainColorSet.wwCurtainColor;
		}

		EntityController museum = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);
		var firstArtifacts = museum.pm.sm.GetActiveArtifacts(museumWing, m_category, ArtifactRegion.ALL);
		// The first slot reads index 0 with no count check, so the wing and category need at least
		// one active entry. With only one entry, the second slot is shown empty and gets no
		// controller to call back.
		firstExhibit.Show(firstArtifacts[0], m_category, museumWing, museum, 0, m_selectedArtifact, this);
		if(firstArtifacts.Count > 1)
		{
			secondExhibit.Show(firstArtifacts[1], m_category, museumWing, museum, 1, m_selectedArtifact, this);
		}
		else
		{
			secondExhibit.Show(null, m_category, museumWing, museum, 1, m_selectedArtifact, null);
		}
	}

	public void ChooseArtifact(Artifact originalArtifact)
	{
		if(m_requestInFlight)
		{
			return;
		}
		
		m_requestInFlight = true;
		WinMgr.GetInstance().ShowSavingAnimation();
		Main.GetInstance().pm.sm.AssignArtifact(m_selectedArtifact, originalArtifact, (bool success)=>
		{
			WinMgr.GetInstance().HideSavingAnimation();
			m_requestInFlight = false;
			// The swap is logged, the window closes and m_onComplete runs only on success.
			if (success)
			{
				// Logs an unequip only when the slot held an artifact.
				if(originalArtifact != null)
				{
					Analytics.GetEvent<MuseumEquipEvent>().Unequip(originalArtifact);
				}
				Analytics.GetEvent<MuseumEquipEvent>().Equip(m_selectedArtifact);
				WinMgr.GetInstance().HideArtifactSwapWin();

				if (m_onComplete != null)
				{
					m_onComplete(m_selectedArtifact);
				}
			}
		}, true);
	}
	
	public void ShowBuff(Artifact artifact)
	{
		buffsWin.gameObject.SetActive(true);
		buffsWin.Show(artifact);
	}

	#region Lifecycle
	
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
