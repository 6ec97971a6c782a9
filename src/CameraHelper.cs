using UnityEngine;

/// <summary>
/// The home/battle camera: its zoom, and a pan kept within GlobalVars.CAMERA_MAX_PAN_X/Y of the
/// world centre.
/// </summary>
public class CameraHelper
{
	/// <summary>
	/// Zoom of the main camera (half the visible height in world units).
	/// </summary>
	public static float OrthographicSize
	{
		get
		{
			return (Camera.main != null) ? Camera.main.orthographicSize : 0f;
		}
		set
		{
			if (Camera.main != null)
			{
				Camera.main.orthographicSize = value;
			}
		}
	}

	public void LateUpdate(float deltaTime)
	{
		if (!GlobalVars.useWorldWarLayout)
		{
			ClampPan();
		}
	}

	/// <summary>
	/// Keeps the main camera within GlobalVars.CAMERA_MAX_PAN_X/Y of the centre.
	/// </summary>
	public static void ClampPan()
	{
		if (Camera.main == null)
		{
			return;
		}
		Transform cameraTransform = Camera.main.transform;
		Vector3 position = cameraTransform.position;
		position.x = Mathf.Clamp(position.x, -GlobalVars.CAMERA_MAX_PAN_X, GlobalVars.CAMERA_MAX_PAN_X);
		position.y = Mathf.Clamp(position.y, -GlobalVars.CAMERA_MAX_PAN_Y, GlobalVars.CAMERA_MAX_PAN_Y);
		cameraTransform.position = position;
	}
}
