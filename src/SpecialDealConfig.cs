/// <summary>
/// &lt;specialDeal killStat packageKey message/&gt;: a bought deal (its kill stat at 1) whose package
/// entity lists what the deal grants.
/// </summary>
public class SpecialDealConfig
{
	public TagEnum killStat;
	public TagEnum packageKey;
	public string message;

	public SpecialDealConfig(BXmlNode node)
	{
		killStat = EntityConfig.ReadTag(node, "killStat");
		packageKey = EntityConfig.ReadTag(node, "packageKey");
		message = EntityConfig.ReadString(node, "message", string.Empty);
	}

	public string GetMessage()
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(message);
	}
}
