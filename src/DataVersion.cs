using System.IO;

/// <summary>
/// The version of the config data cached on the device, kept in Configs/dataVersion.txt as
/// "major.minor" and written on every change. Nothing stored yet reads as 0.-1.
/// </summary>
public class DataVersion
{
	private static DataVersion s_instance;

	private int m_versionMajor;
	private int m_versionMinor = -1;

	public static DataVersion GetInstance()
	{
		if (s_instance == null)
		{
			s_instance = new DataVersion();
		}
		return s_instance;
	}

	public int VersionMajor
	{
		get { return m_versionMajor; }
		set
		{
			m_versionMajor = value;
			Save();
		}
	}

	public int VersionMinor
	{
		get { return m_versionMinor; }
		set
		{
			m_versionMinor = value;
			Save();
		}
	}

	public void Init()
	{
		m_versionMajor = 0;
		m_versionMinor = -1;
		string text = IOUtil.ReadTextFile(FilePath());
		if (text == null)
		{
			return;
		}
		string[] parts = text.Trim().Split('.');
		int major;
		int minor;
		if (parts.Length == 2 && int.TryParse(parts[0], out major) && int.TryParse(parts[1], out minor))
		{
			m_versionMajor = major;
			m_versionMinor = minor;
		}
	}

	private void Save()
	{
		IOUtil.WriteTextFile(FilePath(), m_versionMajor + "." + m_versionMinor);
	}

	private static string FilePath()
	{
		return IOUtil.GetLocalFilePath("dataVersion.txt", "Configs");
	}
}
