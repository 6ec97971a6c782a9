/// <summary>
/// The group a ScopeProfiler's times are added up under.
/// </summary>
public enum ProfileCategory
{
	General,
	Serialization
}
