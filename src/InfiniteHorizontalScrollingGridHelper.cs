using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A horizontal list of any length shown with a fixed buffer of recycled cells. Cell k of the
/// buffer shows item firstIndex + k at x = index * cellWidth, where firstIndex follows how far
/// the scroll view above the grid has moved; each bound cell is handed to OnCellActivated.
/// </summary>
public class InfiniteHorizontalScrollingGridHelper
{
	public Action<int, GameObject> OnCellActivated;

	private GameObject m_grid;
	private UIScrollView m_scrollView;
	private float m_scrollStartX;
	private readonly List<GameObject> m_cells = new List<GameObject>();
	private int m_numTotalCells;
	private double m_cellWidth;

	public void Init(GameObject grid, GameObject cellTemplate, int bufferSize, int numTotalCells, string cellName, double cellWidth)
	{
		m_grid = grid;
		m_cellWidth = cellWidth;
		m_numTotalCells = numTotalCells;
		m_scrollView = grid.GetComponentInParent<UIScrollView>();
		m_scrollStartX = (m_scrollView != null) ? m_scrollView.transform.localPosition.x : 0f;
		foreach (GameObject cell in m_cells)
		{
			UnityEngine.Object.Destroy(cell);
		}
		m_cells.Clear();
		for (int i = 0; i < bufferSize; i++)
		{
			GameObject cell = NGUITools.AddChild(grid, cellTemplate);
			cell.name = cellName + "_" + i;
			cell.SetActive(false);
			m_cells.Add(cell);
		}
	}

	public void SetNumTotalCells(int numTotalCells)
	{
		m_numTotalCells = numTotalCells;
	}

	/// <summary>
	/// Binds the buffer to the items at the scroll position; resetPosition scrolls back to the
	/// first item first.
	/// </summary>
	public void Update(bool resetPosition)
	{
		if (m_grid == null)
		{
			return;
		}
		if (resetPosition && m_scrollView != null)
		{
			m_scrollView.ResetPosition();
		}
		float scrolled = (m_scrollView != null) ? m_scrollStartX - m_scrollView.transform.localPosition.x : 0f;
		int firstIndex = Mathf.Clamp(Mathf.FloorToInt((float)(scrolled / m_cellWidth)), 0, Mathf.Max(0, m_numTotalCells - m_cells.Count));
		for (int k = 0; k < m_cells.Count; k++)
		{
			int index = firstIndex + k;
			GameObject cell = m_cells[k];
			bool used = index < m_numTotalCells;
			cell.SetActive(used);
			if (used)
			{
				cell.transform.localPosition = new Vector3((float)(index * m_cellWidth), 0f, 0f);
				if (OnCellActivated != null)
				{
					OnCellActivated(index, cell);
				}
			}
		}
	}
}
