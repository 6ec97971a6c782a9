/// <summary>
/// A product to register with the store, by its id in each platform's store.
/// </summary>
public class PurchaseItemInit
{
	public string googleProductId;
	public string iTunesProductId;
}
