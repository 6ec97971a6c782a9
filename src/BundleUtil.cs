using UnityEngine;

/// <summary>
/// Which build of the asset bundles suits this device.
/// </summary>
public static class BundleUtil
{
	public enum TextureQuality
	{
		sd,
		hd
	}

	public enum CompressionType
	{
		lz4,
		lzma
	}

	public class Variant
	{
		public TextureQuality Quality;
		public CompressionType Compression;
	}

	/// <summary>
	/// Devices with less memory than this get the sd textures and the smaller lzma bundles.
	/// </summary>
	public const int HD_MEMORY_MB = 2048;

	public static Variant ForDevice()
	{
		bool hd = SystemInfo.systemMemorySize >= HD_MEMORY_MB;
		return new Variant
		{
			Quality = hd ? TextureQuality.hd : TextureQuality.sd,
			Compression = hd ? CompressionType.lz4 : CompressionType.lzma
		};
	}

	/// <summary>
	/// The platform's name in the bundle folders on the server, e.g. "Android" or "StandaloneLinux64".
	/// </summary>
	public static string ToBuildTargetString(this RuntimePlatform platform)
	{
		switch (platform)
		{
		case RuntimePlatform.Android:
			return "Android";
		case RuntimePlatform.IPhonePlayer:
			return "iOS";
		case RuntimePlatform.LinuxPlayer:
			return "StandaloneLinux64";
		default:
			return platform.ToString();
		}
	}
}
