using System;
using System.Collections.Generic;

/// <summary>
/// One bonus an artifact carries: the modifier config id and its amount.
/// </summary>
public class ArtifactModifier
{
	public string modifierId;
	private int m_amount;

	public ArtifactModifier(string modifierId, int amount)
	{
		this.modifierId = modifierId;
		m_amount = amount;
	}

	public int GetAmount()
	{
		return m_amount;
	}

	public Dictionary<string, object> GetSaveData()
	{
		return new Dictionary<string, object> { ["id"] = modifierId, ["amount"] = m_amount };
	}

	public static ArtifactModifier FromData(Dictionary<string, object> data)
	{
		return new ArtifactModifier((string)data["id"], Convert.ToInt32(data["amount"]));
	}
}
