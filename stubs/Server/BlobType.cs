// Stand-in for the maker's server/transport library's blob kinds (BlobType): the kinds of data the
// server stores per player.
public enum BlobType
{
	Model,
	PlayerStatusModel,
	Achievement,
	Quest,
	Campaign,
	Objects
}
