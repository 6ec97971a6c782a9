// Stand-in for UnityEngine.AudioSource (Unity engine): holds the clip to play; there is no sound output, so playing is silent.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		public void Play()
		{
		}
	}
}
