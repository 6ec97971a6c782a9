// Stand-in for UnityEngine.AnimationClip (Unity engine): a placeholder clip with a name and a length; it has no curves, so sampling it poses nothing.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;

		/// <summary>Poses the object as the clip does at the given time; a placeholder clip animates no property.</summary>
		public void SampleAnimation(GameObject go, float time)
		{
		}
	}
}
