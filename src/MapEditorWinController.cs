/*
 * Snapshots the position of each persistent entity in the simulation, keyed by uniqueId, when
 * StartMapEditorMode runs. Any entity whose live position later differs from its snapshot counts
 * as moved. HasModifiedMap, GetSaveObject and ResetMovedBuildings each rebuild that moved set from
 * live positions rather than storing it. StartMapEditorMode must run before the others, because an
 * entity with no snapshot never counts as moved.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map editor: the player moves home buildings around and may leave some to be placed. The
/// positions at the start are kept so the edit can be told apart, saved (GetSaveObject), resumed
/// (ResumeMapEditing) or undone (ResetMovedBuildings).
/// </summary>
public class MapEditorWinController : MonoBehaviour
{
	public GameObject layoutSelectionPanel;

	/// <summary>
	/// Entities that appear after the snapshot is taken have no entry here, so they are never
	/// reported as moved or reset.
	/// </summary>
	private readonly Dictionary<int, Vector3> m_startPositions = new Dictionary<int, Vector3>();
	private List<int> m_entitiesToBePlaced = new List<int>();
	private int m_layoutIndex;
	private bool m_isWorldWar;

	public void StartMapEditorMode(bool isWorldWar)
	{
		m_isWorldWar = isWorldWar;
		m_layoutIndex = 0;
		m_entitiesToBePlaced = new List<int>();
		m_startPositions.Clear();
		foreach (EntityController ec in EditableEntities())
		{
			m_startPositions[ec.uniqueId] = ec.isobody.position;
		}
		GlobalVars.inMapEditorMode = true;
		gameObject.SetActive(true);
	}

	public void ResumeMapEditing(MapEditorData data)
	{
		m_layoutIndex = data.layoutIndex;
		// The list is copied, so a later Clear in ResetMovedBuildings or Cancel leaves the
		// caller's data untouched.
		m_entitiesToBePlaced = (data.entitiesToBePlaced != null) ? new List<int>(data.entitiesToBePlaced) : new List<int>();
		if (data.entityPositions == null)
		{
			return;
		}
		// Restored positions are compared with the snapshots taken by StartMapEditorMode, so that
		// call must come first for resumed moves to count.
		foreach (EntityPosition position in data.entityPositions)
		{
			EntityController ec = Main.GetInstance().GetObjectByUniqueId(position.uniqueId);
			// An entity whose saved id no longer exists is skipped.
			if (ec != null)
			{
				ec.isobody.ForcePosition2(new Vector3(position.x, position.y, position.z));
			}
		}
	}

	public bool HasModifiedMap()
	{
		// Example: a building dragged away and back to its exact start counts as unmoved, while
		// one pending placement alone makes this true.
		return m_entitiesToBePlaced.Count > 0 || MovedEntities().Count > 0;
	}

	public bool IsInLayoutSelection()
	{
		return layoutSelectionPanel != null && layoutSelectionPanel.activeSelf;
	}

	public MapEditorData GetSaveObject()
	{
		MapEditorData data = new MapEditorData();
		data.entityPositions = new List<EntityPosition>();
		foreach (EntityController ec in MovedEntities())
		{
			data.entityPositions.Add(EntityPosition.Create(ec));
		}
		// Copied, so editing that continues after a save does not change the saved object.
		data.entitiesToBePlaced = new List<int>(m_entitiesToBePlaced);
		data.layoutIndex = m_layoutIndex;
		data.isWorldWar = m_isWorldWar;
		return data;
	}

	public void ResetMovedBuildings()
	{
		foreach (EntityController ec in MovedEntities())
		{
			// The lookup always finds its key, because MovedEntities only yields entities that
			// have a start position.
			ec.isobody.ForcePosition2(m_startPositions[ec.uniqueId]);
		}
		m_entitiesToBePlaced.Clear();
	}

	/// <summary>
	/// Leaves the editor; what was moved stays where it is.
	/// </summary>
	public void Cancel()
	{
		m_startPositions.Clear();
		m_entitiesToBePlaced.Clear();
		GlobalVars.inMapEditorMode = false;
		gameObject.SetActive(false);
	}

	private ICollection<EntityController> EditableEntities()
	{
		return Main.GetInstance().GetPersistentObjectsFromList(Main.GetInstance().GetObjectsInSimulation());
	}

	private List<EntityController> MovedEntities()
	{
		List<EntityController> moved = new List<EntityController>();
		foreach (EntityController ec in EditableEntities())
		{
			Vector3 start;
			// Unity's Vector3 inequality is approximate, so a drift of a few hundred-thousandths
			// of a unit still counts as unmoved.
			if (m_startPositions.TryGetValue(ec.uniqueId, out start) && ec.isobody.position != start)
			{
				moved.Add(ec);
			}
		}
		return moved;
	}
}
