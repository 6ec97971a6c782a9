using System;

/// <summary>
/// Local (on-device) notifications: scheduled when the game goes to the background and invalidated
/// when it comes back. There is no notification service here; the schedule is kept and logged.
/// </summary>
public class LocalNotificationCenter
{
	private static LocalNotificationCenter m_instance;

	private DateTime m_scheduledAt = DateTime.MinValue;

	public static LocalNotificationCenter Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new LocalNotificationCenter();
			}
			return m_instance;
		}
	}

	public void ScheduleLocalNotifications()
	{
		m_scheduledAt = DateTime.UtcNow;
		DBG.Log("[LocalNotificationCenter] notifications scheduled at " + m_scheduledAt);
	}

	public void InvalidateLocalNotifications()
	{
		if (m_scheduledAt != DateTime.MinValue)
		{
			DBG.Log("[LocalNotificationCenter] notifications from " + m_scheduledAt + " invalidated");
		}
		m_scheduledAt = DateTime.MinValue;
	}
}
