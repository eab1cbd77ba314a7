/*
 * Turns camera script commands into scene state and plays that state back onto the canvas camera.
 * ApplyCommandToState records the effect and target location in the permanent state and, for a
 * timed move, a move event in the immediate state. ApplyState later compares the permanent state
 * with the last applied copy, switches effects through CameraManager and starts any pending move.
 * OnUpdate then advances that move each frame, and IsReady reports false until the move finishes
 * or Force ends it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace QuavoTo
{
	public class CameraModule : ModuleBase<UIModule>
	{


		internal class PermanentState : SceneStateManager.StatePrototype
		{
			public string GetName() { return "camera"; }

			public string effect		;
			public string effectCamera	;
			public Location location = new Location();
		}
		internal class ImmediateState : SceneStateManager.StatePrototype
		{
			public string GetName() { return "camera"; }

			public MoveEvent move;
			public class MoveEvent
			{
				public Location from;
				public Location to;
				public float time;
				public string ease;
			}
		}
		public CameraModule()
		{
		}

		public override void Init()
		{
			SetCameraLocation(new Location());
		}

		public override int GetOrder() { return 1000; }

		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
		{
			switch (name)
			{
				case "camera_effect":
					{
						{
							// Both effect and camera must be present; if either is missing, both
							// are stored as null, so ApplyState sees a camera change and resets
							// the previous camera's effect.
							var a = NamedArgs(args, 0, "camera", "effect");
							string effect = null;
							string camera = null;
							if (!a.TryGetValue("effect", out effect) || !a.TryGetValue("camera", out camera))
							{
								camera = null;
								effect = null;
							}
							state.Permanent<PermanentState>().effect = effect;
							state.Permanent<PermanentState>().effectCamera = camera;
						}
					}
					break;
				case "camera_move":
					{
						{
							float moveTime = 0.0f;
							string ease = null;
							var l = new Location();
							// Keys accepted by Location.ParseKey go into the target, time and ease
							// are read here, and anything else is ignored. If time fails to parse,
							// TryParse leaves moveTime at 0, so the command becomes an instant
							// jump.
							foreach (var n in NamedArgs(args, 0, "x", "y", "scale", "time"))
							{
								if (l.ParseKey(n.Key, n.Value))
									continue;
								if (n.Key == "time")
									float.TryParse(n.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out moveTime);
								else if (n.Key == "ease")
									ease = n.Value;
							}

							// Only a positive time queues an animated move, starting from the
							// location stored before this command. The permanent location is set
							// to the target either way, so a restored state lands at the end
							// point.
							if (moveTime > 0)
							{
								state.Immediate<ImmediateState>().move = new ImmediateState.MoveEvent()
								{
									from = state.Permanent<PermanentState>().location.Clone(),
									to = l.Clone(),
									time = moveTime,
									ease = ease,
								};
							}
							else
							{
								state.Immediate<ImmediateState>().move = null;
							}
							state.Permanent<PermanentState>().location = l;
						}
					}
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// The module counts as ready only while no move is animating.
		/// </summary>
		public override bool IsReady() { return m_move == null; }
		/// <summary>
		/// When playing, the camera jumps straight to the move's target; otherwise it stays where
		/// it is. In both cases the move is dropped.
		/// </summary>
		public override void Force(bool playing)
		{
			if (playing && m_move != null)
			{
				SetCameraLocation(m_move.to);
			}
			m_move = null;
		}

		public override void OnUpdate()
		{
			if (m_move != null)
			{
				// m_move.time holds progress from 0 to 1 here. For a 2 second move, m_moveSpeed is
				// 0.5, so at 60 fps each frame adds about 0.0083.
				m_move.time += m_moveSpeed * Time.deltaTime;
				SetCameraLocation(Location.Lerp(m_move.from, m_move.to, m_move.time, m_move.ease));
				if (m_move.time >= 1)
					m_move = null;
			}
			else if (m_cameraPosID != null)
			{
				// The id is resolved again every frame, so the camera stays in step with whatever
				// the id currently resolves to.
				var pos = Location.LocationFromId(m_cameraPosID);
				SetCameraLocation(pos.GetPos(), pos.scale);
			}
		}

		void SetCameraLocation(Location l)
		{
			// The id is null for plain coordinates; remembering it is what lets OnUpdate keep
			// tracking an id-based location.
			m_cameraPosID = l.id;
			if (l.id != null)
			{
				l = Location.LocationFromId(l.id);
			}
			SetCameraLocation(l.GetPos(), l.scale);
		}
		void SetCameraLocation(Vector2 pos, float scale)
		{
			// The position is multiplied by scale before it reaches CanvasManager; for example,
			// pos (10, 5) at scale 2 gives CameraPos (20, 10).
			CanvasManager.CameraPos = pos * scale;
			CanvasManager.CameraScale = scale;
		}

		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			PermanentState state = state_.Permanent<PermanentState>();
			PermanentState applied = applied_.Permanent<PermanentState>();

			// A location change cancels any running move and snaps the camera at once. The 0.001
			// tolerance keeps tiny float differences from re-applying.
			if (!state.location.Compare(applied.location, 0.001f))
			{
				m_move = null;
				SetCameraLocation(state.location);
				applied.location = state.location.Clone();
			}
			if (state.effect != applied.effect || state.effectCamera != applied.effectCamera)
			{
				// When the target camera changes and the old one had a non-normal effect, the old
				// camera is set back to NORMAL first. Parse failures, including a null camera
				// name, are swallowed.
				if (state.effectCamera != applied.effectCamera)
				{
					if (EffectFromString(applied.effect) != CameraManager.EFFECT_TYPE.NORMAL)
					{
						try
						{
							CameraManager.CAMERA_TYPE camType =
								(CameraManager.CAMERA_TYPE)System.Enum.Parse(
									typeof(CameraManager.CAMERA_TYPE),
									applied.effectCamera.ToUpper());
							CameraManager.Instance.EffectOn(camType, CameraManager.EFFECT_TYPE.NORMAL, true);
						}
						catch (System.Exception)
						{
						}
					}
				}
				// The name is upper-cased to match CAMERA_TYPE names, and unknown names are
				// ignored. The applied copy still records the new pair, so the same pair is not
				// retried.
				if (!string.IsNullOrEmpty(state.effectCamera))
				{
					try
					{
						CameraManager.CAMERA_TYPE camType =
							(CameraManager.CAMERA_TYPE)System.Enum.Parse(
								typeof(CameraManager.CAMERA_TYPE),
								state.effectCamera.ToUpper());
						CameraManager.Instance.EffectOn(camType, EffectFromString(state.effect), true);
					}
					catch (System.Exception)
					{
					}
				}
				applied.effect = state.effect;
				applied.effectCamera = state.effectCamera;
			}

			// This runs after the snap above, so the move starts from its own from location. Speed
			// is computed from the duration before time is reset to 0 and reused as progress.
			var immediate = state_.Immediate<ImmediateState>();
			if (immediate.move != null)
			{
				m_move = immediate.move;
				m_moveSpeed = 1.0f / immediate.move.time;
				m_move.time = 0.0f;
				SetCameraLocation(immediate.move.from);
			}
		}

		/// <summary>
		/// Null, empty or unknown names fall back to NORMAL instead of throwing.
		/// </summary>
		private CameraManager.EFFECT_TYPE EffectFromString(string name)
		{
			CameraManager.EFFECT_TYPE ret = CameraManager.EFFECT_TYPE.NORMAL;
			if (string.IsNullOrEmpty(name))
				return ret;
			try
			{
				ret = (CameraManager.EFFECT_TYPE)System.Enum.Parse(typeof(CameraManager.EFFECT_TYPE), name.ToUpper());
			}
			catch (System.Exception)
			{
			}
			return ret;
		}

		/// <summary>
		/// One JSON string fills both the permanent and the immediate camera state.
		/// </summary>
		public override void StateFromJSON(string json, SceneStateManager.State state)
		{
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}

		/// <summary>
		/// The active move, or null. Once ApplyState starts it, its time field holds progress, not
		/// duration.
		/// </summary>
		ImmediateState.MoveEvent m_move;
		float m_moveSpeed;
		/// <summary>
		/// Id of the current camera location, or null when the camera sits at plain coordinates.
		/// </summary>
		string m_cameraPosID;
	}
}
