/// <summary>
/// An artifact category as named in the config and the museum data; two categories with the same
/// id are the same category.
/// </summary>
public class ArtifactCategory
{
	public string id;

	public ArtifactCategory(string id)
	{
		this.id = id;
	}

	public override bool Equals(object obj)
	{
		ArtifactCategory other = obj as ArtifactCategory;
		return other != null && other.id == id;
	}

	public override int GetHashCode()
	{
		return id == null ? 0 : id.GetHashCode();
	}

	public override string ToString()
	{
		return id;
	}
}
