using UnityEngine;

/// <summary>
/// Projection from iso space to screen space: one iso unit is one screen unit wide and half a unit
/// high, height (negative z) lifts the point, and z of the result orders drawing (nearer is
/// smaller).
/// </summary>
public static class IsoTransform
{
	public static Vector3 iso2Screen(Vector3 iso)
	{
		return new Vector3(iso.x - iso.y, (iso.x + iso.y) * 0.5f - iso.z, iso.x + iso.y);
	}
}
