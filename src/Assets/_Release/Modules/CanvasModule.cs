/*
 * Keeps a named, ordered list of canvas objects in scene state and mirrors it onto CanvasManager.
 * Script commands add, replace, remove, reorder, animate or set variables on entries in the
 * permanent state. ApplyState compares that list with the last applied copy through
 * CompareListStates and creates, updates, reorders or removes objects so that only differences
 * reach CanvasManager. The applied copy is updated field by field as each change is pushed, so
 * later passes skip values already shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace QuavoTo
{
	public class CanvasModule : ModuleBase<CanvasModule>
	{
		/// <summary>
		/// Everything needed to rebuild one object: type picks what CanvasManager creates, and
		/// variants carries extra named values passed on as object variables.
		/// </summary>
		public class ObjectState
		{
			public string type;
			public Dictionary<string, string> variants = new Dictionary<string, string>();
			public Location location = new Location();
			public string effect;
			public string animation;
			public bool animationLoop;
		}
		internal class PermanentState : SceneStateManager.StatePrototype
		{
			public string GetName() { return "canvas"; }
			public ObjectList<ObjectState> objects = new ObjectList<ObjectState>();
		}

		public CanvasModule()
		{
		}

		public override void Init()
		{
		}

		public override bool ApplyCommandToState(string cmd, List<string> args,
			SceneStateManager.State state, CommandEngine engine)
		{
			switch (cmd)
			{
				case "canvas_clear":
					state.Permanent<PermanentState>().objects.Clear();
					break;
				case "canvas_add":
					{
						var c = new ObjectState();
						string objName = null;
						// Position keys go to the location, and anim sets a looping animation. Any
						// other key becomes a variant; for example, a key open with value 1
						// becomes variants["open"] = "1".
						foreach (var n in NamedArgs(args, 0, "name", "type", "x", "y", "scale"))
						{
							if (c.location.ParseKey(n.Key, n.Value)) continue;
							if (n.Key == "type") c.type = n.Value;
							else if (n.Key == "name") objName = n.Value;
							else if (n.Key == "anim")
							{
								c.animation = n.Value;
								c.animationLoop = true;
							}
							else
								c.variants[n.Key] = n.Value;
						}
						// Without a type, the command removes the named object. With a type, the
						// name defaults to the type, so unnamed objects of the same type share one
						// key.
						if (string.IsNullOrEmpty(c.type))
						{
							if (!string.IsNullOrEmpty(objName))
								state.Permanent<PermanentState>().objects.Remove(objName);
						}
						else
						{
							if (string.IsNullOrEmpty(objName))
								objName = c.type;
							state.Permanent<PermanentState>().objects.Set(objName, c);
						}
					}
					break;
				case "canvas_set_var":
					// Arguments after the object name are merged into its variants: existing keys
					// are overwritten and others kept. An unknown object name does nothing.
					if (args.Count > 1 && !string.IsNullOrEmpty(args[0]))
					{
						var c = state.Permanent<PermanentState>().objects.Get(args[0]);
						if (c == null) break;
						foreach (var n in NamedArgs(args, 1))
							c.variants[n.Key] = n.Value;
					}
					break;
				case "canvas_reorder":
					{
						var objs = state.Permanent<PermanentState>().objects;
						// A pairwise reorder needs both before and after. back and front are each
						// passed with a null partner, and any of the three given are applied in
						// this order.
						var namedArgs = NamedArgs(args, 0, "before", "after");
						string before = null;
						string after = null;
						if (namedArgs.TryGetValue("before", out before) && namedArgs.TryGetValue("after", out after))
							objs.Reorder(before, after);
						string back = null;
						if (namedArgs.TryGetValue("back", out back))
							objs.Reorder(back, null);
						string front = null;
						if (namedArgs.TryGetValue("front", out front))
							objs.Reorder(null, front);
					}
					break;
				case "canvas_animation":
					if (args.Count > 1 && !string.IsNullOrEmpty(args[0]))
					{
						var c = state.Permanent<PermanentState>().objects.Get(args[0]);
						if (c == null) break;
						c.animation = args[1];
						// Looping is the default; a third argument is read by ParseBool, with
						// false as its fallback.
						c.animationLoop = args.Count > 2 ? ParseBool(args[2], false) : true;
					}
					break;
				case "canvas_remove":
					if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
						state.Permanent<PermanentState>().objects.Remove(args[0]);
					break;
				default:
					return false;
			}

			return true;
		}

		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			PermanentState state = state_.Permanent<PermanentState>();
			PermanentState applied = applied_.Permanent<PermanentState>();

			bool updateOrder = false;
			// Builds an object from scratch: create it, place it, then push every variant, the
			// effect and the animation. A looping animation passes 0 as SetAnim's third argument,
			// and a non-looping one passes 1.
			Action<string, ObjectState> add = (name, c) =>
			{
				CanvasManager.AddObject(name, c.type);
				c.location.Apply(name);
				foreach (var v in c.variants)
					CanvasManager.SetObjectVar(name, v.Key, v.Value);
				if (!string.IsNullOrEmpty(c.effect))
					CanvasManager.SetEffect(name, c.effect);
				if (!string.IsNullOrEmpty(c.animation))
					CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0, null);
			};
			CompareListStates(state.objects, applied.objects, add,
				(name, c, a) =>
				{
					// A type change cannot be patched in place. The object is removed and rebuilt,
					// the applied entry is replaced by a clone, and a full reorder is requested so
					// the rebuilt object regains its place.
					if (c.type != a.type)
					{
						CanvasManager.RemoveObject(name);
						add(name, c);
						applied.objects.Set(name, Clone(c));
						updateOrder = true;
						return;
					}
					if (!c.location.Compare(a.location, 0.001f))
					{
						c.location.Apply(name);
						a.location = c.location.Clone();
					}
					if (!string.Equals(c.effect, a.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
						a.effect = c.effect;
					}
					// An animation change also copies the loop flag. The next check therefore
					// fires only when the loop flag alone changed, and it then replays the current
					// animation if there is one.
					if (!string.Equals(c.animation, a.animation))
					{
						CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0, null);
						a.animation = c.animation;
						a.animationLoop = c.animationLoop;
					}
					if (a.animationLoop != c.animationLoop)
					{
						if (!string.IsNullOrEmpty(c.animation))
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0, null);
						a.animationLoop = c.animationLoop;
					}

					// Variants are only added or updated here; a key absent from c is left as it
					// is on the object and in a.
					foreach (var v in c.variants)
					{
						string av;
						if (a.variants.TryGetValue(v.Key, out av) && string.Equals(av, v.Value))
							continue;
						CanvasManager.SetObjectVar(name, v.Key, v.Value);
						a.variants[v.Key] = v.Value;
					}
				},
				(back, front) => { CanvasManager.Reorder(back, front); },
				(name) => { CanvasManager.RemoveObject(name); });
			// After a rebuild, each adjacent pair in the applied list is passed to Reorder to
			// restore the full order; for example, A, B, C gives Reorder(A, B) and then Reorder(B,
			// C).
			if (updateOrder && applied.objects.list.Count > 0)
			{
				// reordering to fix order
				for (int j = 1; j < applied.objects.list.Count; ++j)
					CanvasManager.Reorder(applied.objects.list[j - 1].Key, applied.objects.list[j].Key);
			}
		}

		/// <summary>
		/// The canvas keeps only permanent state, so only that part is read from JSON.
		/// </summary>
		public override void StateFromJSON(string json, SceneStateManager.State state)
		{
			state.permanent.FromJson<PermanentState>(json);
		}
	}
}
