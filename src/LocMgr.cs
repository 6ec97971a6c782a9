using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The localisation table of the current language, keyed by string id. It is read from the local
/// cache Loc/&lt;language&gt;.csv (where a downloaded table is written, seeded from the shipped
/// tables by FtueLoc), else from the build's table. A table is CSV lines "id,text" (text may be
/// quoted, "" for a quote); the id "loc_version" gives the table's version. A missing id looks up
/// the pre-config table, then gives the id back.
/// </summary>
public class LocMgr
{
	public const string DEFAULT_LANGUAGE = "en";
	public const string VERSION_ID = "loc_version";

	public static readonly LocMgr instance = new LocMgr();

	private Dictionary<string, string> m_table;
	private string m_language = DEFAULT_LANGUAGE;
	private bool m_inTextHandoff;
	private int m_version;

	public CultureInfo cultureInfo = CultureInfo.InvariantCulture;

	public string Language
	{
		get { return m_language; }
	}

	public string GetDeviceLanguage()
	{
		string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		return (string.IsNullOrEmpty(language) || language == "iv") ? DEFAULT_LANGUAGE : language;
	}

	/// <summary>
	/// A new language drops the loaded table, so the next Load reads the new one.
	/// </summary>
	public void SetLanguage(string language)
	{
		if (string.IsNullOrEmpty(language))
		{
			language = DEFAULT_LANGUAGE;
		}
		if (language != m_language)
		{
			m_table = null;
			m_version = 0;
		}
		m_language = language;
		try
		{
			cultureInfo = CultureInfo.GetCultureInfo(language);
		}
		catch (CultureNotFoundException)
		{
			cultureInfo = CultureInfo.InvariantCulture;
		}
	}

	/// <summary>
	/// The config parse runs between BeginTextHandoff and EndTextHandoff; the table is not
	/// (re)loaded meanwhile.
	/// </summary>
	public void BeginTextHandoff()
	{
		m_inTextHandoff = true;
	}

	public void EndTextHandoff()
	{
		m_inTextHandoff = false;
	}

	public bool IsReadyToBeLoaded()
	{
		return !m_inTextHandoff;
	}

	public bool IsLoaded()
	{
		return m_table != null;
	}

	/// <summary>
	/// Loads the current language's table from the local cache, or else the build's own table
	/// (the resource Loc/&lt;buildTable&gt;, e.g. Loc/en_6).
	/// </summary>
	public void Load(string buildTable)
	{
		FtueLoc.Sync(m_language);
		string text = IOUtil.ReadTextFile(IOUtil.GetLocalFilePath(m_language + ".csv", "Loc"));
		if (text == null)
		{
			TextAsset shipped = Resources.Load(FtueLoc.RESOURCE_PATH + buildTable) as TextAsset;
			text = (shipped != null) ? shipped.text : null;
		}
		if (text == null)
		{
			DBG.Log("[Loc] no table for language " + m_language + " nor " + buildTable, DBG.LogSeverity.WARN);
			text = string.Empty;
		}
		m_table = ParseTable(text);
		m_version = GetVersion(m_table);
	}

	public static int GetVersion(Dictionary<string, string> table)
	{
		string text;
		int version;
		return (table.TryGetValue(VERSION_ID, out text) && int.TryParse(text, out version)) ? version : 0;
	}

	public int GetLocVersion()
	{
		return m_version;
	}

	public bool Has(string id)
	{
		string text;
		return (m_table != null && m_table.ContainsKey(id)) || PreConfigLocMgr.instance.TryGet(id, out text);
	}

	public string Get(string id)
	{
		string text;
		if ((m_table == null || !m_table.TryGetValue(id, out text)) && !PreConfigLocMgr.instance.TryGet(id, out text))
		{
			return id;
		}
		return text;
	}

	public void Close()
	{
		m_table = null;
		m_version = 0;
	}

	public static Dictionary<string, string> ParseTable(string csv)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		int pos = 0;
		while (pos < csv.Length)
		{
			string id = ReadField(csv, ref pos);
			string text = (pos < csv.Length && csv[pos - 1] == ',') ? ReadField(csv, ref pos) : string.Empty;
			// Anything after the second field is not part of the text.
			while (pos < csv.Length && csv[pos - 1] == ',')
			{
				ReadField(csv, ref pos);
			}
			if (id.Length > 0 && !id.StartsWith("#"))
			{
				table[id] = text;
			}
		}
		return table;
	}

	/// <summary>
	/// Reads one CSV field from pos and leaves pos after the comma or line break ending it.
	/// </summary>
	private static string ReadField(string csv, ref int pos)
	{
		StringBuilder sb = new StringBuilder();
		bool quoted = pos < csv.Length && csv[pos] == '"';
		if (quoted)
		{
			pos++;
		}
		while (pos < csv.Length)
		{
			char c = csv[pos++];
			if (quoted)
			{
				if (c != '"')
				{
					sb.Append(c);
				}
				else if (pos < csv.Length && csv[pos] == '"')
				{
					sb.Append('"');
					pos++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (c == ',' || c == '\n')
			{
				break;
			}
			else if (c != '\r')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}
}
