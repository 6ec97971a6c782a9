using System.Diagnostics;

/// <summary>
/// The loading of the game, step by step: in progress from BeginLoading to FinishLoading; each
/// step reports the milliseconds since loading began.
/// </summary>
public class LoadStepEvent : Analytics.Event
{
	private Stopwatch m_sinceBegin = new Stopwatch();

	public void Awake()
	{
		Send("load_step", "step", "0_Awake", "millis", 0L);
	}

	public void BeginLoading()
	{
		m_inProgress = true;
		m_sinceBegin.Restart();
		Send("load_begin");
	}

	/// <summary>
	/// With dispatchNow the queued events are dispatched at once, so a load that stops later
	/// still reports how far it got.
	/// </summary>
	public void PassStep(string step, bool dispatchNow = true)
	{
		Send("load_step", "step", step, "millis", m_sinceBegin.ElapsedMilliseconds);
		if (dispatchNow)
		{
			Analytics.Platform.DispatchAnalyticsEvents();
		}
	}

	public void FinishLoading()
	{
		Send("load_finish", "millis", m_sinceBegin.ElapsedMilliseconds);
		End();
	}

	public override void End()
	{
		base.End();
		m_sinceBegin.Stop();
	}
}
