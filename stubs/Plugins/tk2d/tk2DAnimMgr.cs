// Stand-in for the tk2d sprite-animation manager the scene holds. The game only tells it to drop
// its cached animation lookups when a new world is loaded. No tk2d animation plays here, so it
// caches nothing; it counts the invalidations so a caller can see they happened.
using UnityEngine;

public class tk2DAnimMgr : MonoBehaviour
{
	public int invalidateCount = 0;

	public void InvalidateCache()
	{
		invalidateCount++;
	}
}
