// Stand-in for UnityEngine.Renderer (Unity engine): holds the shared materials; `materials` gives this renderer's own copies, named "<name> (Instance)" as in Unity.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];
		[System.NonSerialized]
		Material[] m_instances;

		public Material[] materials
		{
			get
			{
				if (m_instances == null)
				{
					m_instances = new Material[sharedMaterials.Length];
					for (int i = 0; i < sharedMaterials.Length; i++)
					{
						m_instances[i] = new Material(sharedMaterials[i]);
						m_instances[i].name = sharedMaterials[i].name + " (Instance)";
					}
				}
				return m_instances;
			}
			set { sharedMaterials = m_instances = value; }
		}
	}
}
