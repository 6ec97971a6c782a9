// Stand-in for UnityEngine.Texture (Unity engine): art is not loaded, a texture is a blank placeholder.
namespace UnityEngine
{
	public class Texture : Object
	{
	}
}
