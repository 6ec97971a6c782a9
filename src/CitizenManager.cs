using UnityEngine;

/// <summary>
/// Counts the citizens the homes house.
/// </summary>
public class CitizenManager : MonoBehaviour
{
	private int m_housed;

	public void AddCitizens(int citizens)
	{
		m_housed += citizens;
	}

	public int GetNumHousedCitizens()
	{
		return m_housed;
	}

	/// <summary>
	/// Every housed citizen is available: nothing in the game puts citizens to work.
	/// </summary>
	public int GetNumCitizensAvailable()
	{
		return m_housed;
	}

	public void Reset()
	{
		m_housed = 0;
	}
}
