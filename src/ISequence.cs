/// <summary>
/// A scripted sequence Main runs: Start when it begins, Update on every fixed update until
/// Main.StopSequence.
/// </summary>
public interface ISequence
{
	void Start();

	void Update();
}
