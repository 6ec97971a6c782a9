/*
 * Holds a player's name and an id that is kept only in FuzzedInt form, written and read through
 * the shared static coefficients.
 */
using UnityEngine;

public class PlayerID
{
	public int id
	{
		get
		{
			return this.fuzzedID.Get(ref PlayerID.idCoefficients);
		}
		set
		{
			this.fuzzedID = FuzzedInt.Create(ref PlayerID.idCoefficients, value);
		}
	}

	public PlayerID()
	{
		// Goes through the setter, so the default of -1 is stored encoded.
		this.id = -1;
		this.name = string.Empty;
	}

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3198580426U;

	private const uint XOR2 = 1133686257U;

	private FuzzedInt fuzzedID;

	public string name;

	/// <summary>
	/// Every instance passes this by ref to each Create and Get call.
	/// </summary>
	public static FuzzingCoefficients idCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};
}
