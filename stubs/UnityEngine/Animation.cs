// Stand-in for UnityEngine.Animation (Unity engine): plays clips by name; play time follows game time (Engine advances it each frame), a clip stops at its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField]
		List<AnimationClip> m_clips = new List<AnimationClip>();
		[System.NonSerialized]
		List<AnimationState> m_states;

		public AnimationClip clip;

		List<AnimationState> States
		{
			get
			{
				if (m_states == null)
				{
					m_states = new List<AnimationState>();
					foreach (AnimationClip c in m_clips)
					{
						m_states.Add(new AnimationState(c.name, c));
					}
				}
				return m_states;
			}
		}

		AnimationState this[string name]
		{
			get { return States.Find(s => s.name == name); }
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public bool isPlaying
		{
			get { return States.Exists(s => s.enabled); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		/// <summary>Starts the default clip from its beginning.</summary>
		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		/// <summary>Starts the named clip from its beginning, stopping the others (all clips share one layer here).</summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			Stop();
			state.enabled = true;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in States)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		/// <summary>Applies the current state of the clips to the object; placeholder clips animate no property.</summary>
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}

		/// <summary>Called by Engine once per frame: moves playing states on and stops those that reached their end.</summary>
		internal void Tick(float deltaTime)
		{
			if (!isActiveAndEnabled)
			{
				return;
			}
			foreach (AnimationState s in States)
			{
				if (!s.enabled)
				{
					continue;
				}
				if (s.time >= s.length)
				{
					s.enabled = false;
					s.time = 0f;
					continue;
				}
				s.time += deltaTime * s.speed;
			}
		}
	}
}
