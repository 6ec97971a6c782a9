// Stand-in for UnityEngine.Camera (Unity engine): camera settings kept as data (nothing is rendered); Camera.main is the first enabled camera tagged "MainCamera".
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public int cullingMask = -1;
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (Component c in Engine.LiveComponents())
				{
					if (c is Camera cam && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera")
					{
						return cam;
					}
				}
				return null;
			}
		}
	}
}
