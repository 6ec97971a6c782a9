using UnityEngine;

/// <summary>
/// The resource purchase window's panel of the player's gold, food and oil against their caps.
/// </summary>
public class ResourcePurchaseWinController : MonoBehaviour
{
	public UILabel goldAmount;
	public UILabel foodAmount;
	public UILabel oilAmount;

	public void UpdateUI()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (pm == null)
		{
			return;
		}
		goldAmount.text = AmountText(pm, TagEnum.GOLD);
		foodAmount.text = AmountText(pm, TagEnum.FOOD);
		oilAmount.text = AmountText(pm, TagEnum.OIL);
	}

	private static string AmountText(PlayerModel pm, TagEnum resource)
	{
		return NumericFormatter.ToDelimitedString(pm.GetTotalStat(resource)) + "/" + NumericFormatter.ToDelimitedString(pm.GetTotalMaxStat(resource));
	}
}
