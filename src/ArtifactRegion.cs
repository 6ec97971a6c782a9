/// <summary>
/// Region an artifact comes from; ALL as a filter matches every region.
/// </summary>
public enum ArtifactRegion
{
	ALL
}
