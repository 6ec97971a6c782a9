/*
 * Builds a popup menu of five sort buttons for the artifact inventory window and hands the chosen
 * sort code back to it. Each button sets m_sort, and the first three toggle between a pair of
 * codes on repeated clicks. ApplySort then passes the code on, hides the menu and has the
 * inventory window refresh. Init must receive the inventory window before any button is clicked.
 */
using UnityEngine;

public class ArtifactSortMenuWinController : MonoBehaviour
{
	#region Inspector Variables

	public UIScrollView scrollView;
	public UIGrid grid;
	public GameObject buttonSlot;

	#endregion

	/// <summary>
	/// Current sort code, 0 after Init. Clicks set 1–2 for newest, 3–4 for quality, 5–6 for level,
	/// 7 for category and 8 for war, and SetSort decides what each code means.
	/// </summary>
	private int m_sort;
	private ArtifactInventoryWinController m_inventoryWin;

	#region Init

	public void Init(ArtifactInventoryWinController inventoryWin)
	{
		m_inventoryWin = inventoryWin;
		// buttonSlot is only a template: it stays hidden, while each button is a clone added under
		// the grid and then activated.
		buttonSlot.SetActive(false);
		m_sort = 0;


		GameObject button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_newest");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_sort_create_time_click");
			// Toggles between 1 and 2 when this button was the last one used, and starts at 1 from
			// any other code. For example, from 3 one click gives 1 and a second gives 2.
			if(m_sort == 1)
			{
				m_sort = 2;
			}
			else
			{
				m_sort = 1;
			}
			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_quality");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_sort_quality_click");
			if(m_sort == 3)
			{
				m_sort = 4;
			}
			else
			{
				m_sort = 3;
			}
			ApplySort();
		};	

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_level");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_sort_level_click");
			if(m_sort == 5)
			{
				m_sort = 6;
			}
			else
			{
				m_sort = 5;
			}
			ApplySort();
		};	

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_category");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_sort_category_click");
			m_sort = 7;
			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_war");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = (GameObject go) =>
		{
			DBG.AddEventHistory("artifact_sort_war_click");
			m_sort = 8;
			ApplySort();
		};

		// Lays out the five clones in the grid and moves the scroll view back to its start.
		grid.repositionNow = true;
		grid.Reposition();
		scrollView.ResetPosition();
	}
	#endregion

	/// <summary>
	/// The code is set before UpdateUI and UpdateArtifacts so that both refreshes use it, and the
	/// menu hides itself between those steps.
	/// </summary>
	private void ApplySort()
	{
		m_inventoryWin.SetSort(m_sort);
		gameObject.SetActive(false);
		m_inventoryWin.UpdateUI();
		m_inventoryWin.UpdateArtifacts();
	}

	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
