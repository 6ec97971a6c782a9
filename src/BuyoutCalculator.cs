/// <summary>
/// Converts between gems and resources at the baseline price the config sets per resource.
/// </summary>
public static class BuyoutCalculator
{
	/// <summary>
	/// The resources the gems buy at the baseline price; 0 for a resource with no price.
	/// </summary>
	public static int ConvertGemsToBaselineCostResources(TagEnum resource, int gems)
	{
		int perGem;
		Main.gameConfig.buyoutRates.TryGetValue(resource, out perGem);
		return gems * perGem;
	}
}
