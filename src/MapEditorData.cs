using System.Collections.Generic;

/// <summary>
/// An unsaved map edit, written to the local profile as JSON when the app is paused or closed and
/// read back to resume the edit.
/// </summary>
public class MapEditorData
{
	public List<EntityPosition> entityPositions = new List<EntityPosition>();
	public List<int> entitiesToBePlaced = new List<int>();
	public int layoutIndex;
	public bool isWorldWar;
}
