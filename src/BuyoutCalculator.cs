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

	/// <summary>
	/// The gems that buy the amount at the baseline price, rounded up: 50 gold at 10 per gem costs
	/// 5 gems, 51 costs 6. The resource must have a price.
	/// </summary>
	public static int ConvertResourcesToBaselineCostGems(TagEnum resource, int amount)
	{
		int perGem = Main.gameConfig.buyoutRates[resource];
		return (amount + perGem - 1) / perGem;
	}
}
