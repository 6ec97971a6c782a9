/// <summary>
/// An int kept in memory only in encoded form, twice under different keys, so that a memory
/// editor can neither find it nor change it unnoticed. Get must be given the coefficients the
/// value was created with; a mismatch between the two copies sets Main.fuzzedMemoryModified.
/// </summary>
public struct FuzzedInt
{
	private uint m_salt;
	private uint m_value1;
	private uint m_value2;

	public static FuzzedInt Create(ref FuzzingCoefficients coefficients, int value)
	{
		FuzzedInt fuzzed;
		fuzzed.m_salt = coefficients.NextSalt();
		fuzzed.m_value1 = (uint)value ^ coefficients.xor1 ^ fuzzed.m_salt;
		fuzzed.m_value2 = (uint)value ^ coefficients.xor2 ^ Rotate(fuzzed.m_salt);
		return fuzzed;
	}

	public static FuzzedInt CreateAndAdd(ref FuzzingCoefficients coefficients, FuzzedInt fuzzed, int amount)
	{
		return Create(ref coefficients, fuzzed.Get(ref coefficients) + amount);
	}

	/// <summary>
	/// A value never created reads 0.
	/// </summary>
	public int Get(ref FuzzingCoefficients coefficients)
	{
		if (m_salt == 0)
		{
			return 0;
		}
		uint value = m_value1 ^ coefficients.xor1 ^ m_salt;
		if (value != (m_value2 ^ coefficients.xor2 ^ Rotate(m_salt)))
		{
			Main.fuzzedMemoryModified = true;
		}
		return (int)value;
	}

	private static uint Rotate(uint salt)
	{
		return (salt << 13) | (salt >> 19);
	}
}
