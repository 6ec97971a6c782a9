using UnityEngine;

/// <summary>
/// Plays sound effects and streams the music. A sound is the clip under Resources/Audio named
/// after its tag, with the action appended for entity and spell sounds (e.g. "cannon_attack").
/// A tag without a clip plays nothing.
/// </summary>
public static class AudioMgr
{
	private static AudioSource m_effects;

	private static AudioSource m_music;

	private static TagEnum m_streaming = TagEnum.NULL;

	public static void Initialize()
	{
		if (m_effects != null)
		{
			return;
		}
		GameObject go = new GameObject("AudioMgr");
		m_effects = go.AddComponent<AudioSource>();
		m_music = go.AddComponent<AudioSource>();
	}

	public static void Play(TagEnum sound)
	{
		PlayClip(m_effects, Tag.GetStringFromTag(sound));
	}

	public static void Play(TagEnum sound, AudioClipAction action)
	{
		PlayClip(m_effects, Tag.GetStringFromTag(sound) + "_" + action.ToString().ToLower());
	}

	public static void Play(EntityController ec, AudioClipAction action)
	{
		if (ec != null)
		{
			Play(ec.entityId, action);
		}
	}

	/// <summary>
	/// Switches the music; asking for the track already playing keeps it going.
	/// </summary>
	public static void Stream(TagEnum music)
	{
		if (music == m_streaming)
		{
			return;
		}
		m_streaming = music;
		PlayClip(m_music, Tag.GetStringFromTag(music));
	}

	private static void PlayClip(AudioSource source, string clipName)
	{
		if (source == null)
		{
			return;
		}
		AudioClip clip = Resources.Load<AudioClip>("Audio/" + clipName);
		if (clip == null)
		{
			return;
		}
		source.clip = clip;
		source.Play();
	}
}
