/// <summary>
/// Gives collectible items to the home player.
/// </summary>
public static class Collectible
{
	/// <summary>
	/// Adds amount of the collectible to the home player. With showBubble the source entity shows
	/// the gain; save writes the player state at once.
	/// </summary>
	public static void GiveCollectible(TagEnum collectible, EntityController source, bool save, bool showBubble, int amount)
	{
		Main main = Main.GetInstance();
		main.pm.SimAdd(collectible, amount);
		if (showBubble && source != null)
		{
			source.AddBubbleText("+" + amount + " " + Tag.GetTagDescription(collectible));
		}
		if (save)
		{
			main.SavePlayerState();
		}
	}
}
