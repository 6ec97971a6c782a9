using UnityEngine;

/// <summary>
/// The camera on the world war map: while that layout is shown, the pan is kept within
/// GlobalVars.CAMERA_MAX_PAN_X/Y of the map centre.
/// </summary>
public class WWCameraHelper
{
	public void LateUpdate(float deltaTime)
	{
		if (GlobalVars.useWorldWarLayout)
		{
			CameraHelper.ClampPan();
		}
	}
}
