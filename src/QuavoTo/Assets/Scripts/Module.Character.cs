/*
 * Turns character script commands into scene state, then replays that state onto the canvas.
 * ApplyCommandToState writes lasting per-character data (location, parts, animation, flip, effect)
 * into PermanentState. It also queues one-shot speak entries and ordered events into
 * ImmediateState. ApplyState compares the new permanent state with the last applied copy to add,
 * update, reorder or remove canvas objects. It then runs each character's queued events as one
 * chained sequence. Characters with a finite animation or a timed move sit in a wait list, so
 * IsReady stays false until the chain's completion callbacks clear them or Force empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTo;

namespace QuavoTo
{
	public class CharacterModule : ModuleBase<CharacterModule>
	{
		/// <summary>
		/// Names still waited on. AddToWait adds a name without duplicates, and RemoveFromWait or
		/// Force removes it.
		/// </summary>
		List<string> m_waitForCharacters = new List<string>();

		internal class PermanentState : SceneStateManager.StatePrototype
		{
			public ObjectList<CharacterState> characters = new ObjectList<CharacterState>();
			/// <summary>
			/// Characters listed here skip the saved-variable lookup on "enter", so their parts
			/// always come from the command arguments.
			/// </summary>
			public List<string> ignorePermanent;
			public string animationAppear;
			public string animationDisappear;

			public string GetName() { return "characters"; }
		}

		public class CharacterState
		{
			public Location location = new Location();
			public string animation;
			public bool animationLoop = false;
			public string effect;
			public bool flip = false;
			public Dictionary<string, string> parts = new Dictionary<string, string>();
		}

		internal class ImmediateState : SceneStateManager.StatePrototype
		{
			public class Speak
			{
				public string target;
				public string voice;
				public float weight;
			}

			public class Event
			{
				public string target;
				/// <summary>
				/// Only AnimationEvent overrides this, so position and disappear events never count
				/// as looped.
				/// </summary>
				public virtual bool Looped() { return false; }
			}

			public class AnimationEvent : Event
			{
				public string animation;
				public int count = 0;

				/// <summary>
				/// A count of 0 means play endlessly. A count of 2 plays twice and is not looped.
				/// </summary>
				public override bool Looped() { return count == 0; }
			}

			public class PositionEvent : Event
			{
				public Location location;
				public string animation;
				public float time = 0;
			}

			public class DisappearEvent : Event
			{
			}

			public string GetName() { return "characters"; }

			public List<Speak> speak = new List<Speak>();

			public List<Event> events = new List<Event>();

			/// <summary>
			/// Yields each distinct target once, in order of its first event, so ApplyState builds
			/// exactly one chain per character.
			/// </summary>
			public IEnumerable<string> GetEventTargets()
			{
				if (events.Any())
				{
					var unique = new System.Collections.Generic.HashSet<string>();
					foreach (var e in events)
					{
						if (unique.Add(e.target))
							yield return e.target;
					}
				}
			}

			public IEnumerable<Event> GetEvents(string targetName)
			{
				foreach (var e in events)
				{
					if (e.target == targetName)
						yield return e;
				}
			}

			/// <summary>
			/// Walks the events backwards so ApplyState can build a chain from the last event
			/// forward, with each step wrapping the step that follows it.
			/// </summary>
			public IEnumerable<Event> GetEventsR(string targetName)
			{
				for (var i = events.Count - 1; i >= 0; --i)
				{
					var e = events[i];
					if (e.target == targetName)
						yield return e;
				}
			}

			/// <summary>
			/// While a looping animation is queued for the target, the "change_position" and
			/// "animation" sub-commands skip their own events.
			/// </summary>
			public bool HasLoopedEvent(string targetName)
			{
				foreach (var ev in GetEvents(targetName))
				{
					if (ev.Looped())
						return true;
				}
				return false;
			}

			public bool HasEventWithType(string targetName, Type t)
			{
				foreach (var ev in GetEvents(targetName))
				{
					if (ev.GetType() == t)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true when the command, and for "character" its sub-command, is handled, and
		/// false otherwise. For "character", args[0] is the character name and args[1] the
		/// sub-command.
		/// </summary>
		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state_, CommandEngine engine)
		{
			if (name == "exit_characters")
			{
				var state = state_.Permanent<PermanentState>();
				state.characters.Clear();
				return true;
			}
			else if (name == "characters_animations")
			{
				var state = state_.Permanent<PermanentState>();
				var named = NamedArgs(args, 0,
					"appear",
					"disappear");
				foreach (var n in named)
				{
					if (n.Key == "appear")
						state.animationAppear = n.Value;
					if (n.Key == "disappear")
						state.animationDisappear = n.Value;
				}
				return true;
			}
			else if (name == "character")
			{
				var state = state_.Permanent<PermanentState>();
				var immState = state_.Immediate<ImmediateState>();

				var characterName = args[0];
				var chara = state.characters.Get(characterName);
				var command = args[1];
				if (command == "enter")
				{
					// "enter" always builds a fresh state and replaces any existing entry, so
					// earlier parts, effect and flip are dropped.
					chara = new CharacterState();

					var named = NamedArgs(args, 2,
						"style",
						"expression",
						"x",
						"y",
						"scale");

					// Keys other than anim, flip and location keys are stored as visual parts.
					foreach (var n in named)
					{
						if (n.Key == "anim")
						{
							chara.animation = n.Value;
							chara.animationLoop = true;
							continue;
						}
						else if (n.Key == "flip")
						{
							chara.flip = ParseBool(n.Value, true);
							continue;
						}
						else if (chara.location.ParseKey(n.Key, n.Value))
						{
							continue;
						}
						string saveData;
						// A saved string variable named "<character>.<key>", such as "hero.style",
						// overrides the argument unless the character is in ignorePermanent or no
						// save data is loaded.
						if (!(state.ignorePermanent != null && state.ignorePermanent.Contains(characterName))
								&& SingletonMonoBehaviour<GameManager>.IsInstantiated()
								&& SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData != null
								&& SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.Data.StringVariables.TryGetValue(characterName + "." + n.Key, out saveData ))
						{
							chara.parts[n.Key] = saveData;
						}
						else
							chara.parts[n.Key] = n.Value;
					}

					// Computed before Set, so the appear animation plays only for a character that
					// was not already present.
					var add = state.characters.GetIdx(characterName) < 0;

					state.characters.Set(characterName, chara);

					immState.speak.Add(new ImmediateState.Speak { target = characterName });
					// A position event with time 0 places the character instantly. Cloning stops
					// later edits of chara.location from changing the queued target.
					immState.events.Add(new ImmediateState.PositionEvent { target = characterName, location = chara.location.Clone() });
					if (add && !string.IsNullOrEmpty(state.animationAppear)) {
						immState.events.Add(new ImmediateState.AnimationEvent {target = characterName, animation = state.animationAppear, count = 1});
					}
				}
				else if (command == "exit")
				{
					// Captured before Remove, so the disappear animation is queued only for a
					// character that actually existed.
					var remove = state.characters.GetIdx(characterName) >= 0; 
					state.characters.Remove(characterName);

					if (remove && !string.IsNullOrEmpty(state.animationDisappear)) {
						// Looped events for this character are dropped so an endless animation
						// cannot sit in the chain ahead of the disappear animation.
						immState.events.RemoveAll(e => e.target == characterName && e.Looped());
						immState.events.Add(new ImmediateState.AnimationEvent{target = characterName, animation = state.animationDisappear, count = 1});						
						// A DisappearEvent makes ApplyState's removed handler skip RemoveObject,
						// which leaves removal to the event chain. Without a disappear animation,
						// the removed handler removes the object directly.
						immState.events.Add(new ImmediateState.DisappearEvent{target = characterName});
					}
				}
				else if (command == "change_parts")
				{
					if (chara != null)
					{
						var named = NamedArgs(args, 2);
						foreach (var n in named)
						{
							chara.parts[n.Key] = n.Value;
						}
					}
				}
				else if (command == "speak")
				{
					// Voice comes from args[2] and weight from args[3]. The weight defaults to 1
					// when missing or unparsable.
					immState.speak.Add(new ImmediateState.Speak { target = characterName, voice = args.Count > 2 ? args[2] : null, weight = ParseFloat(args.Count > 3 ? args[3] : null, 1) });
				}
				else if (command == "change_position")
				{
					if (chara != null)
					{
						// Moves are ignored while a looping animation is queued for this
						// character.
						if (!immState.HasLoopedEvent(characterName))
						{
							var time = 0f;
							string animation = null;
							// Clears any earlier id. A non-empty id is resolved in ApplyState to
							// the current position and scale of the object with that name.
							chara.location.id = null;
							var named = NamedArgs(args, 2,
								"x",
								"y",
								"scale"
							);
							foreach (var n in named)
							{
								if (chara.location.ParseKey(n.Key, n.Value))
									continue;
								else if (n.Key == "time")
									time = ParseFloat(n.Value, 0);
								else if (n.Key == "animation")
									animation = n.Value;
							}
							
							if (immState.HasLoopedEvent(characterName)) return true;
							immState.events.Add(new ImmediateState.PositionEvent{ target = characterName, time = time, animation = animation, location = chara.location.Clone() });
						}
					}
				}
				else if (command == "effect")
				{
					if (chara != null)
					{
						if (args.Count > 2)
							chara.effect = args[2];
					}
				}
				else if (command == "flip")
				{
					if (chara != null)
					{
						if (args.Count > 2)
							chara.flip = ParseBool(args[2], true);
					}
				}
				else if (command == "animation")
				{
					if (chara != null)
					{
						if (args.Count > 2)
						{
							if (immState.HasLoopedEvent(characterName)) return true;
							
							chara.animation = args[2];
							int count = 0;
							bool resetIdle = false;

							var named = NamedArgs(args, 3);
							foreach (var n in named)
							{
								if (n.Key == "after" && n.Value == "idle")
								{
									resetIdle = true;
								}
								else if (n.Key == "count")
									count = ParseInt(n.Value, 0);
							}

							// A count of 0 loops the animation. For example, "count=3" plays three
							// times and is not looped.
							chara.animationLoop = count == 0;

							immState.events.Add(new ImmediateState.AnimationEvent {target = characterName, animation = chara.animation, count = count});

							// "after=idle" only matters with a finite count. It queues an endless
							// idle animation after the finite one and stores "idle" as the lasting
							// animation so later comparisons match.
							if (resetIdle && count > 0) {
								chara.animation = "idle";
								immState.events.Add(new ImmediateState.AnimationEvent {target = characterName, animation = chara.animation, count = 0});
							}
						}
					}
				}
				else if (command == "to_front")
				{
					// The reorder is reflected on the canvas through the moved handler in
					// ApplyState.
					state.characters.Reorder(null, characterName);
				}
				else if (command == "permanent_var")
				{
					// Writes "<character>.<args[2]>" into the loaded save so a later "enter" picks
					// it up. Nothing happens without a GameManager or loaded save data.
					if (args.Count > 3) {
						var key = characterName + "." + args[2];
						if (SingletonMonoBehaviour<GameManager>.IsInstantiated() && SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData != null) {
							SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.Data.StringVariables[key] = args[3];
						}
					}
				}
				else if (command == "ignore_permanent")
				{
					// "ignore" true adds the name once, and false removes it. Without an "ignore"
					// argument the list is left unchanged.
					var named = NamedArgs(args, 2, "ignore");
					string value;
					if (named.TryGetValue("ignore", out value)) {
						if (ParseBool(value, true)) {
							if (state.ignorePermanent == null)
								state.ignorePermanent = new List<string>();
							if (!state.ignorePermanent.Contains(characterName))
								state.ignorePermanent.Add(characterName);
						} else if (state.ignorePermanent != null)
							state.ignorePermanent.Remove(characterName);
					}
				}
				else if (command == "change_expression")
				{
					if (chara != null)
					{
						if (args.Count > 2)
							chara.parts["expression"] = args[2];
					}
				}
				else if (command == "change_outfit")
				{
					if (chara != null)
					{
						if (args.Count > 2)
							chara.parts["style"] = args[2];
					}
				}
				else
					return false;

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Clearing the wait list makes IsReady return true without waiting for pending canvas
		/// callbacks.
		/// </summary>
		public override void Force(bool playing)
		{
			m_waitForCharacters.Clear();
		}

		public override bool IsReady()
		{
			return m_waitForCharacters.Count == 0;
		}

		/// <summary>
		/// state_ is the target state and applied_ the last applied one. The handlers copy each
		/// change into the applied entries so the next comparison sees only new differences.
		/// </summary>
		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			var state = state_.Permanent<PermanentState>();
			var stateApplied = applied_.Permanent<PermanentState>();

			var immState = state_.Immediate<ImmediateState>();

			CompareListStates(state.characters, stateApplied.characters,

				(name, c) => { // new chara
					CanvasManager.AddObject(name, name);
					c.location.Apply(name);
					foreach (var p in c.parts)
					{
						CanvasManager.SetObjectVar(name, p.Key, p.Value);
					}
					if (!string.IsNullOrEmpty(c.effect))
						CanvasManager.SetEffect(name, c.effect);
					if (c.flip)
						CanvasManager.SetFlip(name, true);
					// When an animation event is queued, the event chain sets the animation, so
					// the lasting one is not applied here.
					if (!string.IsNullOrEmpty(c.animation) && !immState.HasEventWithType(name, typeof(ImmediateState.AnimationEvent))) {
						CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0);
					}
				},

				(name, c, a) => { // changed
					if (!c.location.Compare(a.location))
					{
						// A queued position event moves the object instead. The applied copy is
						// still updated so the change is not applied twice.
						if (!immState.HasEventWithType(name, typeof(ImmediateState.PositionEvent)))
							c.location.Apply(name);
						a.location = c.location.Clone();
					}

					if (!string.Equals(c.effect, a.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
						a.effect = c.effect;
					}

					if (c.flip != a.flip) {
						CanvasManager.SetFlip(name, c.flip);
						a.flip = c.flip;
					}

					if (!string.Equals(c.animation, a.animation) || c.animationLoop != a.animationLoop)
					{
						if (!immState.HasEventWithType(name, typeof(ImmediateState.AnimationEvent)))
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0);
						a.animation = c.animation;
						a.animationLoop = c.animationLoop;
					}

					foreach (var p in c.parts)
					{
						string val;
						if (a.parts.TryGetValue(p.Key, out val)
							&& string.Equals(val, p.Value))
						{
							continue;
						}

						CanvasManager.SetObjectVar(name, p.Key, p.Value);
						a.parts[p.Key] = p.Value;
					}

					// Parts missing from the new state are cleared on the canvas by setting them
					// to null.
					if (c.parts.Count != a.parts.Count)
					{
						var remove = a.parts.Keys.Except(c.parts.Keys).ToList();
						foreach (var k in remove)
						{
							CanvasManager.SetObjectVar(name, k, null);
							a.parts.Remove(k);
						}
					}
				},

				(before, after) => { // moved
					CanvasManager.Reorder(before, after);
				},

				(name) => { // removed
					// With a queued disappear event, the chain removes the object after its
					// disappear animation.
					if (!immState.HasEventWithType(name, typeof(ImmediateState.DisappearEvent)))
						CanvasManager.RemoveObject(name);
				}
			);

			foreach (var name in immState.GetEventTargets())
			{
				Action action = null;

				// Built backwards, each step keeps the next step as its callback. For events
				// [Position, Animation count 1, Disappear], calling the final action places the
				// character, and the animation's finish then runs Disappear.
				foreach(var e in immState.GetEventsR(name))
				{
					var prev = action;
					var act = new Action(() => {
						// The last step in the chain: a looped event cannot finish, so the wait is
						// cleared now. Otherwise a callback clears the wait when the step
						// completes.
						if (prev == null) {
							if (e.Looped()) {
								RemoveFromWait(e.target);
							}
							else {
								prev = () => {
									RemoveFromWait(e.target);
								};
							}
						}

						if (e.GetType() == typeof(ImmediateState.AnimationEvent))
						{
							var anim = (ImmediateState.AnimationEvent)e;
							if (anim.count > 0)
								AddToWait(anim.target);
							CanvasManager.SetAnim(anim.target, anim.animation, anim.count, 0, prev);
						}
						else if (e.GetType() == typeof(ImmediateState.PositionEvent))
						{
							var pos = (ImmediateState.PositionEvent)e;
							// Instant placement needs no tween, so the next step runs at once.
							if (pos.time < 0.001f) {
								pos.location.Apply(pos.target);
								if (prev != null) prev();
							}
							else {
								var location = pos.location;
								if (!string.IsNullOrEmpty(location.id)) {
									var posScale = CanvasManager.GetObjectPosScale(location.id);
									location = new Location { x = posScale.Pos.x, y = posScale.Pos.y, scale = posScale.Scale };
								}
								
								// Plays the given animation during the move and switches back to
								// an endless idle before the next step runs.
								if (!string.IsNullOrEmpty(pos.animation)) {
									CanvasManager.SetAnim(pos.target, pos.animation, 0, 0, null);
									var lastAction = prev;
									prev = () => {
										CanvasManager.SetAnim(pos.target, "idle", 0, 0, null);
										lastAction();
									};
								}

								// The character stays in the wait list until the last step's
								// callback removes it.
								AddToWait(pos.target);
								CanvasManager.SetPos(pos.target, location.GetPos(), location.scale, pos.time, prev);
							}
						}
						else if (e.GetType() == typeof(ImmediateState.DisappearEvent))
						{
							CanvasManager.RemoveObject(e.target);
							RemoveFromWait(e.target);
						}
					});
					action = act;
				}
				if (action != null)
					action();
			}

			// Speak entries are applied after all event chains have started.
			foreach (var sp in immState.speak)
			{
				CanvasManager.SetSpeak(sp.target, sp.voice, sp.weight);
			}
		}

		public override void StateFromJSON(string json, SceneStateManager.State state)
		{
			// The permanent and immediate parts of the state are read from the same JSON.
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}

		void AddToWait(string name)
		{
			// Null or empty names are ignored in both wait-list helpers.
			if (string.IsNullOrEmpty(name))
				return;
			if (!m_waitForCharacters.Contains(name))
				m_waitForCharacters.Add(name);
		}

		void RemoveFromWait(string name)
		{
			if (string.IsNullOrEmpty(name))
				return;
			m_waitForCharacters.Remove(name);
		}
	}
}
