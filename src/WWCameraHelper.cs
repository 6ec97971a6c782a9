using UnityEngine;

/// <summary>
/// The camera on the world war map: while that layout is shown, the pan is kept within
/// GlobalVars.CAMERA_MAX_PAN_X/Y of the map centre.
/// </summary>
public class WWCameraHelper
{
	public void LateUpdate(float deltaTime)
	{
		if (!GlobalVars.useWorldWarLayout || Camera.main == null)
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
