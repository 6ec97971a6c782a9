// Stand-in for UnityEngine.AudioClip (Unity engine): a blank placeholder sound with a name.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
