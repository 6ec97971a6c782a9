/// <summary>
/// Star rating of an artifact; the value is the number of stars, and also the number of modifier
/// slots the quality fills.
/// </summary>
public enum ArtifactQuality
{
	STANDARD = 1,
	REMARKABLE = 2,
	EXCEPTIONAL = 3,
	IMMACULATE = 4,
	PRISTINE = 5
}
