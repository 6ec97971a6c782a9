/// <summary>
/// One line of an entity's info panel: a title over a subtitle with an icon, optionally a bar
/// (current of max) and the change the next level brings.
/// </summary>
public class InfoBarData
{
	public string title;
	public string subtitle;
	public string spriteId;
	public int current;
	public int max;
	public string changedAmount;
}
