using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tags an entity carries (the component EntityController.GetTagComponent returns), and the
/// mapping between tag names and TagEnum values.
/// </summary>
public class Tag : MonoBehaviour
{
	private static Dictionary<string, TagEnum> s_tagsByName;
	private static Dictionary<TagEnum, string> s_namesByTag;

	private HashSet<TagEnum> m_tags = new HashSet<TagEnum>(TagEnumComparer.Instance);

	public static void StaticInit()
	{
		Dictionary<string, TagEnum> tagsByName = new Dictionary<string, TagEnum>(StringComparer.Ordinal);
		Dictionary<TagEnum, string> namesByTag = new Dictionary<TagEnum, string>(TagEnumComparer.Instance);
		foreach (TagEnum tag in Enum.GetValues(typeof(TagEnum)))
		{
			string name = tag.ToString();
			tagsByName[name] = tag;
			namesByTag[tag] = name;
		}
		s_namesByTag = namesByTag;
		s_tagsByName = tagsByName;
	}

	/// <summary>
	/// A null or empty name gives NULL; a name that is no tag gives Unknown.
	/// </summary>
	public static TagEnum GetTagFromString(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return TagEnum.NULL;
		}
		if (s_tagsByName == null)
		{
			StaticInit();
		}
		TagEnum tag;
		return s_tagsByName.TryGetValue(name, out tag) ? tag : TagEnum.Unknown;
	}

	public static string GetStringFromTag(TagEnum tag)
	{
		if (s_namesByTag == null)
		{
			StaticInit();
		}
		string name;
		return s_namesByTag.TryGetValue(tag, out name) ? name : ((int)tag).ToString();
	}

	/// <summary>
	/// The localised name of the tag: its name is the localisation key.
	/// </summary>
	public static string GetTagDescription(TagEnum tag)
	{
		return Main.GetInstance().miscMessagesMgr.GetWithLoc(GetStringFromTag(tag));
	}

	public static bool HasTag(EntityController ec, TagEnum tag)
	{
		if (ec == null)
		{
			return false;
		}
		Tag tags = ec.GetTagComponent();
		return tags != null && tags.HasTag(tag);
	}

	public bool HasTag(TagEnum tag)
	{
		return m_tags.Contains(tag);
	}

	public void AddTag(TagEnum tag)
	{
		m_tags.Add(tag);
	}
}
