// Stand-in for UnityEngine.Texture2D (Unity engine): a blank placeholder 2D texture.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
	}
}
