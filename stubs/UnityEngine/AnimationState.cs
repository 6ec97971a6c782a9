// Stand-in for UnityEngine.AnimationState (Unity engine): the play state of one clip in an Animation.
namespace UnityEngine
{
	public sealed class AnimationState
	{
		public readonly string name;
		public readonly AnimationClip clip;
		public float time;
		public float speed = 1f;
		public bool enabled;

		internal AnimationState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
		}

		public float length
		{
			get { return clip.length; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}
	}
}
