using UnityEngine;

/// <summary>
/// Centers its active children on its own position: after a reposition request their extent is
/// shifted so its middle is at zero. Put on a grid, it runs after the grid has laid the children
/// out in the same frame.
/// </summary>
public class UICenterChildren : MonoBehaviour
{
	public bool repositionNow;

	private void LateUpdate()
	{
		if (!repositionNow)
		{
			return;
		}
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				Vector3 p = child.localPosition;
				minX = Mathf.Min(minX, p.x);
				maxX = Mathf.Max(maxX, p.x);
				minY = Mathf.Min(minY, p.y);
				maxY = Mathf.Max(maxY, p.y);
			}
		}
		if (minX > maxX)
		{
			return;
		}
		Vector3 offset = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, 0f);
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				child.localPosition -= offset;
			}
		}
	}
}
