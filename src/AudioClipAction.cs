/// <summary>
/// AudioMgr appends this name, lowercased and after an underscore, to the tag's clip name.
/// </summary>
public enum AudioClipAction
{
	Place,
	Attack
}
