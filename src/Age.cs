/// <summary>
/// Display names of the player's ages, from the localised "age_N" messages.
/// </summary>
public static class Age
{
	public static string GetAgeName(int age)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc("age_" + age);
	}
}
