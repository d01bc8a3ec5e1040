// Plain stand-in for the engine (UnityEngine): animation states that advance with time, and the
// default clip that plays when its object enters the level unless playAutomatically is off. Clips
// are placeholders with a name and a length; they hold no curves, so sampling moves no bones.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum AnimationBlendMode { Blend, Additive }

	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1;
		public float weight;
		public bool enabled;
		public int layer;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;

		public float length => clip.length;
		public float normalizedTime { get => time / length; set => time = value * length; }
		public float normalizedSpeed { get => speed / length; set => speed = value * length; }

		internal AnimationState Copy() => (AnimationState)MemberwiseClone();
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		bool awoken;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public bool animateOnlyIfVisible { get; set; } = true;

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
		}

		public bool Play(string name)
		{
			AnimationState state = this[name];
			if (state == null) {
				return false;
			}
			foreach (AnimationState other in states.Where(s => s != state && s.layer == state.layer)) {
				other.enabled = false;
				other.time = 0;
			}
			state.enabled = true;
			state.weight = 1;
			return true;
		}

		/// <summary>
		/// Both overloads switch at once, like Play; Unity instead fades the weights over
		/// fadeLength.
		/// </summary>
		public void CrossFade(string name) => Play(name);
		public void CrossFade(string name, float fadeLength) => Play(name);

		public void Stop()
		{
			foreach (AnimationState state in states) {
				state.enabled = false;
				state.time = 0;
			}
		}

		/// <summary>
		/// Does nothing here; in Unity it applies the enabled states to the bones at their current
		/// times.
		/// </summary>
		public void Sample() {}

		public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();

		internal void Awake()
		{
			if (!awoken && playAutomatically && clip != null) {
				Play(clip.name);
			}
			awoken = true;
		}

		internal void Advance(float deltaTime)
		{
			foreach (AnimationState state in states.Where(s => s.enabled)) {
				state.time += deltaTime * state.speed;
				if (state.wrapMode == WrapMode.ClampForever) {
					state.time = Mathf.Clamp(state.time, 0, state.length);
				} else if ((state.wrapMode == WrapMode.Once || state.wrapMode == WrapMode.Default) && (state.time > state.length || state.time < 0)) {
					state.enabled = false;
					state.time = 0;
				}
			}
		}

		internal override void OnCloned()
		{
			states = states.Select(s => s.Copy()).ToList();
			awoken = false;
		}
	}
}
