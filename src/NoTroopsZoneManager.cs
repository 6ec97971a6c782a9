using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the cells where troops may not be deployed: RebuildMesh takes the world's active no-troop
/// cells as render quads and shows them; Hide hides them.
/// </summary>
public class NoTroopsZoneManager : MonoBehaviour
{
	public List<Vector3[]> quads = new List<Vector3[]>();
	public bool shown;

	public void RebuildMesh()
	{
		quads.Clear();
		World world = Main.GetInstance().GetWorld();
		foreach (ushort index in world.GetNoTroopCells())
		{
			int x;
			int y;
			world.ConvertIndexToXY(index, out x, out y);
			quads.Add(world.ConvertWorldXYToRenderQuad(x, y, 0f));
		}
		shown = true;
	}

	public void Hide()
	{
		shown = false;
	}

	public void Reset()
	{
		quads.Clear();
		shown = false;
	}
}
