using System.Collections.Generic;

/// <summary>
/// &lt;promo id package splashURL bundleSize start end trackBySession conditionDuration&gt;: a promotion,
/// sale or package on offer between start and end (unix seconds, 0 = open). A conditional sale
/// lists its &lt;condition conditionID extraData frequency/&gt; children.
/// </summary>
public class PromoConfig
{
	public string id;
	public string packageId;
	public string splashURL;
	public long bundleSize;
	public double startTime;
	public double endTime;
	/// <summary>
	/// The conditions in the form ConditionalInfo.SetFromServer reads.
	/// </summary>
	public Dictionary<string, object> conditions = new Dictionary<string, object>();

	public PromoConfig(BXmlNode node)
	{
		id = EntityConfig.ReadString(node, "id", string.Empty);
		packageId = EntityConfig.ReadString(node, "package", string.Empty);
		splashURL = EntityConfig.ReadString(node, "splashURL", string.Empty);
		bundleSize = long.Parse(EntityConfig.ReadString(node, "bundleSize", "0"), System.Globalization.CultureInfo.InvariantCulture);
		startTime = EntityConfig.ReadFloat(node, "start", 0f);
		endTime = EntityConfig.ReadFloat(node, "end", 0f);
		conditions["trackBySession"] = EntityConfig.ReadBool(node, "trackBySession").ToString();
		conditions["conditionDuration"] = EntityConfig.ReadString(node, "conditionDuration", "0");
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		foreach (BXmlNode condition in node.FindChildren("condition"))
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["conditionID"] = EntityConfig.ReadInt(condition, "conditionID", 0);
			entry["frequency"] = EntityConfig.ReadInt(condition, "frequency", 0);
			if (condition.HasAttribute("extraData"))
			{
				entry["extraData"] = condition.GetAttribute("extraData");
			}
			list.Add(entry);
		}
		conditions["conditions"] = list.ToArray();
	}

	public bool IsActive()
	{
		double now = Main.getUnwarpedTime();
		return (startTime <= 0 || now >= startTime) && (endTime <= 0 || now < endTime);
	}

	/// <summary>
	/// The splash of the package this promo offers when it names one, else its own.
	/// </summary>
	public string GetSplashURL()
	{
		PromoConfig package;
		if (!string.IsNullOrEmpty(packageId) && Main.gameConfig.promoConfigs.TryGetValue(packageId, out package))
		{
			return package.splashURL;
		}
		return splashURL;
	}

	private static bool IsOffered(Dictionary<string, PromoConfig> configs, string id)
	{
		PromoConfig config;
		return !string.IsNullOrEmpty(id) && configs != null && configs.TryGetValue(id, out config) && config.IsActive();
	}

	/// <summary>
	/// A sale with that id is running now.
	/// </summary>
	public static bool HasSale(string saleId)
	{
		return IsOffered(Main.gameConfig.saleConfigs, saleId);
	}

	/// <summary>
	/// A package with that id is on offer now.
	/// </summary>
	public static bool HasPackage(string packageId)
	{
		return IsOffered(Main.gameConfig.promoConfigs, packageId);
	}

	/// <summary>
	/// The package on offer for the target right now: the target itself when it is offered, empty
	/// otherwise.
	/// </summary>
	public static string GetCurrentPackageIdByTargetId(string targetId)
	{
		return HasPackage(targetId) ? targetId : string.Empty;
	}
}
