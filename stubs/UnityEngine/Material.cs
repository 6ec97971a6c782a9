// Stand-in for UnityEngine.Material (Unity engine): material settings kept as data (nothing is rendered).
namespace UnityEngine
{
	public class Material : Object
	{
		public int renderQueue = 2000;

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			renderQueue = source.renderQueue;
		}
	}
}
