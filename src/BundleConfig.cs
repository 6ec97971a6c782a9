/// <summary>
/// &lt;bundle name gate size/&gt;: an asset bundle, the download gate it belongs to and its size in
/// bytes.
/// </summary>
public class BundleConfig
{
	/// <summary>
	/// The gates in the order a player needs them: install before the first play, off_rails for
	/// after the tutorial, preload ahead of later content.
	/// </summary>
	public enum LoadingGate
	{
		install,
		off_rails,
		preload
	}

	public string name;
	public LoadingGate gate;
	public long size;

	public BundleConfig(BXmlNode node)
	{
		name = EntityConfig.ReadString(node, "name", string.Empty);
		gate = (LoadingGate)System.Enum.Parse(typeof(LoadingGate), EntityConfig.ReadString(node, "gate", "install"));
		size = long.Parse(EntityConfig.ReadString(node, "size", "0"), System.Globalization.CultureInfo.InvariantCulture);
	}
}
