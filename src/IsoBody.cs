using UnityEngine;

/// <summary>
/// An entity's body in iso space: the center position (height as negative z) and the footprint
/// box. A position counts as valid once it was set through the body or marked safe; an entity
/// that was never placed has none.
/// </summary>
public class IsoBody
{
	public Vector3 position;
	public Vector3 box;
	public float fallSpeed;
	private bool m_hasVerifiedPosition;
	private Vector3 m_verifiedPosition;

	public Bounds GetBounds()
	{
		return new Bounds(position, box);
	}

	public void ForcePosition2(Vector3 newPosition)
	{
		position = newPosition;
		m_verifiedPosition = newPosition;
		m_hasVerifiedPosition = true;
	}

	/// <summary>
	/// False when the body was never placed, or when its position was changed other than through
	/// ForcePosition2 or MarkPositionSafeForPersistence.
	/// </summary>
	public bool IsPositionValid()
	{
		return m_hasVerifiedPosition && m_verifiedPosition == position;
	}

	public void MarkPositionSafeForPersistence()
	{
		m_verifiedPosition = position;
		m_hasVerifiedPosition = true;
	}
}
