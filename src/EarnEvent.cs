/// <summary>
/// Resources earned through an entity (a vault withdrawal); the balance is the one before
/// earning.
/// </summary>
public class EarnEvent : Analytics.Event
{
	public void Withdraw(EntityController ec, TagEnum resource, int amount, int balanceBefore, int balanceMax)
	{
		Send("earn", "action", "withdraw", "source", Tag.GetStringFromTag(ec.entityId), "sourceLevel", ec.GetLevel(),
			"resource", Tag.GetStringFromTag(resource), "amount", amount, "balanceBefore", balanceBefore, "balanceMax", balanceMax);
	}
}
