using System.Collections.Generic;

/// <summary>
/// Which units stand in the zone of which area-of-effect source. The world registers a unit with
/// every source of a cell it enters or that is laid over it.
/// </summary>
public class AoeManager
{
	private static readonly List<EntityController> s_none = new List<EntityController>();

	private Dictionary<EntityController, List<EntityController>> m_receivers = new Dictionary<EntityController, List<EntityController>>();

	/// <summary>
	/// A unit is registered with a source once, however many of its cells it shares.
	/// </summary>
	public void RegisterAoeReceiver(EntityController source, EntityController receiver)
	{
		List<EntityController> receivers;
		if (!m_receivers.TryGetValue(source, out receivers))
		{
			receivers = new List<EntityController>();
			m_receivers[source] = receivers;
		}
		if (!receivers.Contains(receiver))
		{
			receivers.Add(receiver);
		}
	}

	public void UnregisterAoeReceiver(EntityController source, EntityController receiver)
	{
		List<EntityController> receivers;
		if (m_receivers.TryGetValue(source, out receivers))
		{
			receivers.Remove(receiver);
		}
	}

	public void UnregisterAllReceivers(EntityController source)
	{
		m_receivers.Remove(source);
	}

	/// <summary>
	/// A copy, so receivers may unregister while it is walked.
	/// </summary>
	public List<EntityController> GetReceivers(EntityController source)
	{
		List<EntityController> receivers;
		return m_receivers.TryGetValue(source, out receivers) ? new List<EntityController>(receivers) : s_none;
	}

	public void Reset()
	{
		m_receivers.Clear();
	}
}
