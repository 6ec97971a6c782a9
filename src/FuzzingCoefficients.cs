/// <summary>
/// The keys a FuzzedInt or FuzzedLong is stored under. random is the state of the generator
/// that salts each stored value; creating a value advances it, hence callers pass it by ref.
/// </summary>
public struct FuzzingCoefficients
{
	public int random;
	public uint xor1;
	public uint xor2;

	/// <summary>
	/// A fresh non-zero salt (a zero salt marks a value that was never created).
	/// </summary>
	public uint NextSalt()
	{
		unchecked
		{
			random = random * 1103515245 + 12345;
			return (uint)random | 1u;
		}
	}
}
