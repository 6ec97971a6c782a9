using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The few texts needed before the configs and the localisation table are in (connection errors,
/// loading), shipped as the resource Loc/PreConfig/&lt;language&gt; in LocMgr's table format;
/// a language without one uses LocMgr.DEFAULT_LANGUAGE's.
/// </summary>
public class PreConfigLocMgr
{
	public const string RESOURCE_PATH = "Loc/PreConfig/";

	public static readonly PreConfigLocMgr instance = new PreConfigLocMgr();

	private Dictionary<string, string> m_table = new Dictionary<string, string>();

	public void Load(string language)
	{
		TextAsset asset = Resources.Load(RESOURCE_PATH + language) as TextAsset;
		if (asset == null)
		{
			asset = Resources.Load(RESOURCE_PATH + LocMgr.DEFAULT_LANGUAGE) as TextAsset;
		}
		if (asset == null)
		{
			DBG.Log("[Loc] no pre-config table for language " + language, DBG.LogSeverity.WARN);
			m_table = new Dictionary<string, string>();
			return;
		}
		m_table = LocMgr.ParseTable(asset.text);
	}

	public bool TryGet(string id, out string text)
	{
		return m_table.TryGetValue(id, out text);
	}
}
