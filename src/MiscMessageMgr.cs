using System;

/// <summary>
/// The game's texts by id, through LocMgr; with arguments the text is a format string.
/// </summary>
public class MiscMessageMgr
{
	public string GetWithLoc(string id, params object[] args)
	{
		string text = LocMgr.instance.Get(id);
		if (args.Length == 0)
		{
			return text;
		}
		try
		{
			return string.Format(text, args);
		}
		catch (FormatException)
		{
			DBG.Log("[Loc] bad format text for " + id + ": " + text, DBG.LogSeverity.WARN);
			return text;
		}
	}
}
