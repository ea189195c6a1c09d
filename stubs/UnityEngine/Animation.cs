// Stand-in for the Unity engine's Animation: clips play for their length in game time and then
// stop (a Loop clip plays on); nothing is drawn or sampled.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		/// <summary>A blank clip plays for half a second.</summary>
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationClip()
		{
			length = 0.5f;
		}
	}

	public class AnimationState
	{
		private float startTime;
		internal bool playing;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			speed = 1f;
			weight = 1f;
			wrapMode = clip.wrapMode;
		}

		public float time
		{
			get { return playing ? (Time.time - startTime) * speed : 0f; }
			set { startTime = Time.time - (speed == 0f ? 0f : value / speed); }
		}

		public float normalizedTime
		{
			get { return length <= 0f ? 1f : time / length; }
			set { time = value * length; }
		}

		internal void Start()
		{
			playing = true;
			enabled = true;
			startTime = Time.time;
		}

		internal bool IsPlaying
		{
			get { return playing && enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length); }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> states = new List<AnimationState>();

		/// <summary>As set in the scene: a blank placeholder clip until a script sets another.</summary>
		public AnimationClip clip { get; set; } = new AnimationClip { name = "default" };
		public WrapMode wrapMode { get; set; }
		public bool playAutomatically { get; set; }

		public AnimationState this[string name]
		{
			get
			{
				foreach(AnimationState s in states)
				{
					if(s.name == name) return s;
				}
				return AddClip(clip != null && clip.name == name ? clip : new AnimationClip { name = name }, name);
			}
		}

		public AnimationState AddClip(AnimationClip c, string name)
		{
			states.RemoveAll(s => s.name == name);
			AnimationState state = new AnimationState(c, name);
			if(wrapMode != WrapMode.Default && c.wrapMode == WrapMode.Default) state.wrapMode = wrapMode;
			states.Add(state);
			return state;
		}

		/// <summary>As the indexer does, a clip the scripts name is there (the scene holds it): a blank one.</summary>
		public AnimationClip GetClip(string name)
		{
			return this[name].clip;
		}

		public bool isPlaying
		{
			get { return states.Exists(s => s.IsPlaying); }
		}

		public bool IsPlaying(string name)
		{
			return states.Exists(s => s.name == name && s.IsPlaying);
		}

		public bool Play()
		{
			if(clip == null) return false;
			return Play(clip.name);
		}

		public bool Play(string name)
		{
			Stop();
			this[name].Start();
			return true;
		}

		public void Stop()
		{
			foreach(AnimationState s in states) s.playing = false;
		}

		public void Stop(string name)
		{
			this[name].playing = false;
		}

		public void Sample() { }

		public IEnumerator GetEnumerator()
		{
			return states.ToArray().GetEnumerator();
		}
	}
}
