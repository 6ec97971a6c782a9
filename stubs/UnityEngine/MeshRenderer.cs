// Stand-in for UnityEngine.MeshRenderer (Unity engine): a renderer of a mesh; draws nothing.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
