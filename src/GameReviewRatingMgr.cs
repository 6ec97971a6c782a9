/// <summary>
/// Asks the store for the in-app review prompt. There is no store here; the request is logged.
/// </summary>
public class GameReviewRatingMgr
{
	public static GameReviewRatingMgr instance = new GameReviewRatingMgr();

	private int m_promptsShown = 0;

	public void ShowGameReviewRatingPrompt()
	{
		m_promptsShown++;
		DBG.Log("[GameReviewRatingMgr] review prompt requested (" + m_promptsShown + " this run)");
	}
}
