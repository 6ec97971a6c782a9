// Stand-in for UnityEngine.Collider (Unity engine): base of the colliders; there is no physics here, a collider only carries its enabled flag.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}
}
