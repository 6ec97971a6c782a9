/// <summary>
/// Captures an entity's unique id and its body's current x, y, z position as plain fields.
/// </summary>
public class EntityPosition
{
	public int uniqueId;

	public float x;

	public float y;

	public float z;

	public static EntityPosition Create(EntityController ec)
	{
		// The float coordinates are copied, so later movement of the body leaves this snapshot
		// unchanged.
		return new EntityPosition
		{
			uniqueId = ec.uniqueId,
			x = ec.isobody.position.x,
			y = ec.isobody.position.y,
			z = ec.isobody.position.z
		};
	}
}
