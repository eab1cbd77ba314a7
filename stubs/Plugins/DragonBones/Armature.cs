// Stands in for the DragonBones 5.x runtime's armature, slots and animation state machine (timing and events, no rendering).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DragonBones
{
	public delegate void ListenerDelegate<T>(string type, T eventObject);

	public class EventObject
	{
		public const string COMPLETE = "complete";
		public string type;
		public Armature armature;
		public AnimationState animationState;
	}

	public enum AnimationFadeOutMode { None, SameLayer, SameGroup, SameLayerAndGroup, All, Single }

	public class AnimationConfig
	{
		public AnimationFadeOutMode fadeOutMode;
		public bool resetToPose;
		public int layer, playTimes;
		public string animation, group, name;

		public AnimationConfig() { Clear(); }

		public void Clear()
		{
			fadeOutMode = AnimationFadeOutMode.All;
			resetToPose = true;
			layer = 0;
			playTimes = -1;
			animation = group = name = "";
		}
	}

	public class TransformObject
	{
		internal string _name;
		public string name => _name;
	}

	public class Slot : TransformObject
	{
		public int displayIndex { get; set; }
	}

	public class AnimationState
	{
		public string name { get; internal set; }
		public string group { get; internal set; }
		public int layer { get; internal set; }
		public int playTimes { get; internal set; }
		public float totalTime { get; internal set; }
		public float weight { get; set; } = 1;
		public bool isPlaying { get; internal set; }
		public bool isCompleted { get; internal set; }
		public float currentTime => totalTime <= 0 ? 0 : isCompleted || playTimes > 0 && time >= totalTime * playTimes ? totalTime : time % totalTime;
		internal float time;

		public void Play() { if (!isCompleted) isPlaying = true; }
		public void Stop() => isPlaying = false;

		// Returns true when this step runs out the play count.
		internal bool Advance(float dt)
		{
			if (!isPlaying || isCompleted) return false;
			time += dt;
			if (playTimes > 0 && time >= totalTime * playTimes)
			{
				time = totalTime * playTimes;
				isPlaying = false;
				isCompleted = true;
				return true;
			}
			return false;
		}
	}

	public class Animation
	{
		readonly Armature armature;
		readonly List<AnimationState> states = new List<AnimationState>();

		internal Animation(Armature armature) { this.armature = armature; }

		public bool HasAnimation(string animationName) => animationName != null && armature.armatureData.animations.ContainsKey(animationName);
		public List<AnimationState> GetStates() => states;

		// playTimes: -1 = as in the data, 0 = loop for ever, n = n times.
		public AnimationState Play(string animationName = null, int playTimes = -1)
		{
			if (string.IsNullOrEmpty(animationName))
			{
				foreach (var s in states) s.Play();
				return states.LastOrDefault();
			}
			var config = new AnimationConfig { animation = animationName, playTimes = playTimes };
			return PlayConfig(config);
		}

		public AnimationState PlayConfig(AnimationConfig config)
		{
			string animationName = string.IsNullOrEmpty(config.animation) ? config.name : config.animation;
			if (animationName == null || !armature.armatureData.animations.TryGetValue(animationName, out var data)) return null;
			string group = config.group ?? "";
			// Matching states are removed at once. The DragonBones runtime can instead fade them
			// out over a fade time.
			states.RemoveAll(s => FadesOut(config.fadeOutMode, s, config.layer, group));
			var state = new AnimationState
			{
				name = string.IsNullOrEmpty(config.name) ? animationName : config.name,
				group = group,
				layer = config.layer,
				playTimes = config.playTimes < 0 ? data.playTimes : config.playTimes,
				totalTime = data.duration,
				isPlaying = true,
			};
			states.Add(state);
			return state;
		}

		public AnimationState GotoAndStopByProgress(string animationName, float progress = 0)
		{
			var state = PlayConfig(new AnimationConfig { animation = animationName, playTimes = 1 });
			if (state == null) return null;
			state.time = state.totalTime * Math.Max(0, Math.Min(1, progress));
			state.Stop();
			return state;
		}

		static bool FadesOut(AnimationFadeOutMode mode, AnimationState s, int layer, string group)
		{
			switch (mode)
			{
				case AnimationFadeOutMode.SameLayer: return s.layer == layer;
				case AnimationFadeOutMode.SameGroup: return s.group == group;
				case AnimationFadeOutMode.SameLayerAndGroup: return s.layer == layer && s.group == group;
				case AnimationFadeOutMode.All: case AnimationFadeOutMode.Single: return true;
				default: return false;
			}
		}

		internal List<AnimationState> Advance(float dt) => states.ToArray().Where(s => s.Advance(dt)).ToList();
	}

	public class Armature
	{
		readonly List<Slot> slots;
		public ArmatureData armatureData { get; }
		public Animation animation { get; }
		public string name => armatureData.name;
		internal Action<string, EventObject> dispatch;

		internal Armature(ArmatureData data)
		{
			armatureData = data;
			slots = data.slots.Select(s => new Slot { _name = s.name, displayIndex = s.displayIndex }).ToList();
			animation = new Animation(this);
		}

		public List<Slot> GetSlots() => slots;

		// Moves every playing state on; a state whose play count runs out fires COMPLETE.
		public void AdvanceTime(float passedTime)
		{
			// Only COMPLETE is ever sent here, while the DragonBones runtime also sends events
			// such as start and loopComplete.
			foreach (var state in animation.Advance(passedTime))
				dispatch?.Invoke(EventObject.COMPLETE, new EventObject { type = EventObject.COMPLETE, armature = this, animationState = state });
		}
	}
}
