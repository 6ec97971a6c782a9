// Stand-in for UnityEngine.BoxCollider (Unity engine): a box collider; there is no physics, it only carries its enabled flag.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
	}
}
