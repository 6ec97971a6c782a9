using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The entities in the simulation, indexed by their entity id and by each of their tags, in the
/// order they entered.
/// </summary>
public class TagQuery
{
	private static readonly ReadOnlyCollection<EntityController> s_empty = new ReadOnlyCollection<EntityController>(new List<EntityController>());

	private Dictionary<TagEnum, List<EntityController>> m_index = new Dictionary<TagEnum, List<EntityController>>();
	private Dictionary<EntityController, List<TagEnum>> m_keys = new Dictionary<EntityController, List<TagEnum>>();

	/// <summary>
	/// Adding an entity already indexed does nothing. Tags are read at the time of adding.
	/// </summary>
	public void Add(EntityController ec)
	{
		if (m_keys.ContainsKey(ec))
		{
			return;
		}
		List<TagEnum> keys = new List<TagEnum> { ec.entityId };
		foreach (TagEnum tag in ec.c.tags)
		{
			if (!keys.Contains(tag))
			{
				keys.Add(tag);
			}
		}
		foreach (TagEnum tag in new TagEnum[] { TagEnum.player_troop, TagEnum.defender })
		{
			if (!keys.Contains(tag) && ec.HasTag(tag))
			{
				keys.Add(tag);
			}
		}
		foreach (TagEnum key in keys)
		{
			List<EntityController> list;
			if (!m_index.TryGetValue(key, out list))
			{
				list = new List<EntityController>();
				m_index[key] = list;
			}
			list.Add(ec);
		}
		m_keys[ec] = keys;
	}

	public void Remove(EntityController ec)
	{
		List<TagEnum> keys;
		if (!m_keys.TryGetValue(ec, out keys))
		{
			return;
		}
		foreach (TagEnum key in keys)
		{
			m_index[key].Remove(ec);
		}
		m_keys.Remove(ec);
	}

	public ReadOnlyCollection<EntityController> Get(TagEnum tag)
	{
		List<EntityController> list;
		return m_index.TryGetValue(tag, out list) ? list.AsReadOnly() : s_empty;
	}

	/// <summary>
	/// The first entity that entered with the tag, or null.
	/// </summary>
	public EntityController GetOne(TagEnum tag)
	{
		List<EntityController> list;
		return (m_index.TryGetValue(tag, out list) && list.Count > 0) ? list[0] : null;
	}

	public void Clear()
	{
		m_index.Clear();
		m_keys.Clear();
	}
}
