using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The artifacts of one category in one museum wing, on show and in store, in the order the sort
/// menu chose. Picking one opens the swap window to put it on show.
/// </summary>
public class ArtifactInventoryWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel titleLabel;
	public UIGrid artifactGrid;
	public GameObject artifactSlot;
	public GameObject sortButton;
	public UILabel sortLabel;
	public ArtifactSortMenuWinController sortMenu;

	/// <summary>
	/// The sort menu's label for each sort code (see ArtifactSortMenuWinController).
	/// </summary>
	private static readonly string[] SORT_NAMES = { "artifact_sort", "artifact_newest", "artifact_newest", "artifact_quality", "artifact_quality", "artifact_level", "artifact_level", "artifact_category", "artifact_war" };

	private int m_sort;
	private ArtifactCategory m_category;
	private MuseumWing m_wing;
	private readonly List<ArtifactInventorySlotController> m_slots = new List<ArtifactInventorySlotController>();

	public void Init()
	{
		artifactSlot.SetActive(false);
		sortMenu.Init(this);
		sortMenu.gameObject.SetActive(false);
		UIEventListener.Get(closeButton).onClick = go =>
		{
			DBG.AddEventHistory("artifact_inventory_close_click");
			WinMgr.GetInstance().HideArtifactWin();
		};
		UIEventListener.Get(sortButton).onClick = go =>
		{
			DBG.AddEventHistory("artifact_inventory_sort_click");
			sortMenu.gameObject.SetActive(true);
		};
	}

	public void Show(ArtifactCategory category, MuseumWing wing)
	{
		m_category = category;
		m_wing = wing;
		titleLabel.text = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(category);
		UpdateUI();
		UpdateArtifacts();
	}

	public void SetSort(int sort)
	{
		m_sort = sort;
	}

	public void UpdateUI()
	{
		sortLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(SORT_NAMES[m_sort]);
	}

	/// <summary>
	/// The artifacts on show first, then the ones in store, each group in the chosen order.
	/// </summary>
	public List<Artifact> GetArtifacts()
	{
		StatManager sm = Main.GetInstance().pm.sm;
		List<Artifact> onShow = sm.GetActiveArtifacts(m_wing, m_category, ArtifactRegion.ALL);
		onShow.RemoveAll(a => a == null);
		List<Artifact> inStore = sm.GetAssignableArtifacts(m_category, ArtifactRegion.ALL, m_wing);
		onShow.Sort(Compare);
		inStore.Sort(Compare);
		onShow.AddRange(inStore);
		return onShow;
	}

	/// <summary>
	/// Codes 1/2 newest/oldest first (a newer artifact has a higher id), 3/4 best/worst quality,
	/// 5/6 highest/lowest level, 7 by category name, 8 war wing first; 0 keeps the newest first.
	/// Ties go to the newer artifact.
	/// </summary>
	public int Compare(Artifact x, Artifact y)
	{
		int result = 0;
		switch (m_sort)
		{
		case 2:
			result = x.id.CompareTo(y.id);
			break;
		case 3:
			result = y.quality.CompareTo(x.quality);
			break;
		case 4:
			result = x.quality.CompareTo(y.quality);
			break;
		case 5:
			result = y.level.CompareTo(x.level);
			break;
		case 6:
			result = x.level.CompareTo(y.level);
			break;
		case 7:
			result = string.CompareOrdinal(x.category.id, y.category.id);
			break;
		case 8:
			result = (y.wing == MuseumWing.WAR).CompareTo(x.wing == MuseumWing.WAR);
			break;
		}
		return (result != 0) ? result : y.id.CompareTo(x.id);
	}

	public void UpdateArtifacts()
	{
		List<Artifact> artifacts = GetArtifacts();
		List<Artifact> onShow = Main.GetInstance().pm.sm.GetActiveArtifacts(m_wing, m_category, ArtifactRegion.ALL);
		while (m_slots.Count < artifacts.Count)
		{
			GameObject slot = NGUITools.AddChild(artifactGrid.gameObject, artifactSlot);
			m_slots.Add(slot.GetComponent<ArtifactInventorySlotController>());
		}
		for (int i = 0; i < m_slots.Count; i++)
		{
			bool used = i < artifacts.Count;
			m_slots[i].gameObject.SetActive(used);
			if (used)
			{
				m_slots[i].Init(artifacts[i], onShow.Contains(artifacts[i]), this);
			}
		}
		artifactGrid.repositionNow = true;
	}

	/// <summary>
	/// Opens the swap window to put the artifact on show in one of its category's exhibits.
	/// </summary>
	public void PickArtifact(Artifact artifact)
	{
		WinMgr.GetInstance().ShowArtifactSwapWin(artifact, m_category, m_wing, a => UpdateArtifacts());
	}

	private void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	private void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
