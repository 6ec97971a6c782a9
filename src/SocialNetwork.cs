/// <summary>
/// Networks a sign-in can name; SoftConnect always signs in with GOOGLEPLAY.
/// </summary>
public enum SocialNetwork
{
	GOOGLEPLAY
}
