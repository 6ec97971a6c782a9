/// <summary>
/// Resources spent through an entity (a vault deposit); the balance is the one before spending.
/// </summary>
public class SpendEvent : Analytics.Event
{
	public void Deposit(EntityController ec, TagEnum resource, int amount, int balanceBefore, int balanceMax)
	{
		Send("spend", "action", "deposit", "item", Tag.GetStringFromTag(ec.entityId), "itemLevel", ec.GetLevel(),
			"currency", Tag.GetStringFromTag(resource), "amount", amount, "balanceBefore", balanceBefore, "balanceMax", balanceMax);
	}
}
