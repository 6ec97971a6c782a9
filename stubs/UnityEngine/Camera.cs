// Stand-in for UnityEngine.Camera (Unity engine): camera settings kept as data (nothing is rendered), and where a world point falls in its view; Camera.main is the first enabled camera tagged "MainCamera".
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

		/// <summary>
		/// An orthographic camera looking along z, unrotated, as wide as the screen's aspect: the
		/// bottom-left of its view is (0,0), the top-right (1,1); z is the distance in front of it.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 offset = position - transform.position;
			float halfWidth = orthographicSize * Screen.width / Screen.height;
			return new Vector3(offset.x / (2f * halfWidth) + 0.5f, offset.y / (2f * orthographicSize) + 0.5f, offset.z);
		}
	}
}
