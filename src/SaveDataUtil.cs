/// <summary>
/// The version stamped on the save blobs this build writes. Main.InitServer adds each branch's
/// own offset, so that builds of different branches never read each other's saves.
/// </summary>
public static class SaveDataUtil
{
	public static int NEW_DEV_SAVE_VERSION = 1;
}
