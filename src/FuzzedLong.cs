/// <summary>
/// A long kept in memory only in encoded form, like FuzzedInt.
/// </summary>
public struct FuzzedLong
{
	private ulong m_salt;
	private ulong m_value1;
	private ulong m_value2;

	public static FuzzedLong Create(ref FuzzingCoefficients coefficients, long value)
	{
		FuzzedLong fuzzed;
		// Two NextSalt draws form the high and low halves, and each has its low bit set, so the
		// salt is never 0, which Get reads as never created.
		fuzzed.m_salt = ((ulong)coefficients.NextSalt() << 32) | coefficients.NextSalt();
		fuzzed.m_value1 = (ulong)value ^ Key(coefficients.xor1, coefficients.xor2) ^ fuzzed.m_salt;
		fuzzed.m_value2 = (ulong)value ^ Key(coefficients.xor2, coefficients.xor1) ^ Rotate(fuzzed.m_salt);
		return fuzzed;
	}

	/// <summary>
	/// A value never created reads 0.
	/// </summary>
	public long Get(ref FuzzingCoefficients coefficients)
	{
		if (m_salt == 0)
		{
			return 0;
		}
		ulong value = m_value1 ^ Key(coefficients.xor1, coefficients.xor2) ^ m_salt;
		// Both copies are decoded with the same keys. On a mismatch the flag is set, but the first
		// copy's value is still returned.
		if (value != (m_value2 ^ Key(coefficients.xor2, coefficients.xor1) ^ Rotate(m_salt)))
		{
			Main.fuzzedMemoryModified = true;
		}
		return (long)value;
	}

	private static ulong Key(uint high, uint low)
	{
		return ((ulong)high << 32) | low;
	}

	/// <summary>
	/// Rotates left by 29 bits.
	/// </summary>
	private static ulong Rotate(ulong salt)
	{
		return (salt << 29) | (salt >> 35);
	}
}
