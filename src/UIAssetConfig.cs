/// <summary>
/// How UIAssetMgr loads and keeps a UI asset.
/// </summary>
public class UIAssetConfig
{
	public enum AssetType
	{
		prefab,
	}
}
