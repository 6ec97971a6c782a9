/// <summary>
/// The player actions and states a conditional sale can wait for; the numbers are the ids the
/// sale data uses.
/// </summary>
public enum ConditionalID
{
	None = 0,
	Login = 1,
	LastLogin = 2,
	SaleExpired = 3,
	PackageExpired = 4
}
