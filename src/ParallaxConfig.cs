using UnityEngine;

public class ParallaxConfig
{
	/// <summary>
	/// Static parallax values shared by all layers; the anchors and offsets and the layer objects
	/// are meant to be assigned from the GUI.
	/// </summary>
	public static float background_offset = 200.0f;
	public static float midground_close_move_speed = 8.0f;
	public static float midground_far_move_speed = 4.0f;
	public static float background_move_speed = 1.0f;

	// These numbers control the "depth" sight and apparent scaling.
	public static float midground_close_zoom_factor = 0.02f;
	public static float midground_far_zoom_factor = 0.02f;
	/// <summary>
	/// The negative value makes the background scale opposite to the midground layers when zooming.
	/// </summary>
	public static float background_zoom_factor = -0.05f;

	// Position variables passed to Parallax.cs - can be set from within GUI
	public static float background_anchor = -800f;
	public static float bgContainer_offset = 0f;
	public static float midground_close_offset = 0f;
	public static float midground_close_anchor = 0f;
	public static float midground_far_offset = 0f;
	public static float midground_far_anchor = 0f;

	// These GameObjects must be set from within GUI
	public static GameObject background;
	public static GameObject midground_far;
	public static GameObject midground_close;
	
	public ParallaxConfig()
	{
	}

	public static void config(Main main)
	{
		// this file left overs from a past version where each world
		// would dynamically change the parallax speeds.
	}
}
