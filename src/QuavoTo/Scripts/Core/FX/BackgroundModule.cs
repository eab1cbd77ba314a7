/*
 * Handles background script commands. ApplyCommandToState records the background type, camera
 * effect, fade time and per-background variables into scene state. ApplyState compares that state
 * with the last applied state and pushes only the differences to CanvasManager and CameraManager.
 * A fade event stored in immediate state starts a fade through black, which OnUpdate advances each
 * frame; while it runs, IsReady reports false.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Xml.Serialization;

namespace QuavoTo
{
    public class BackgroundModule : ModuleBase<BackgroundModule>
    {
        /// <summary>
        /// type is the name passed to CanvasManager.AddObject; variants are the per-object
        /// variables forwarded through SetObjectVar.
        /// </summary>
        class BackgroundState
        {
            public string type;

            public Dictionary<string, string> variants = new Dictionary<string, string>();
        }

        class PermanentState : SceneStateManager.StatePrototype
        {
            public string effect;
            public float fadeTime;
            /// <summary>
            /// Holds the background requested so far by script commands; the "background" command
            /// replaces it whenever a new background is set.
            /// </summary>
            public BackgroundState value = new BackgroundState();

            public string GetName()
            {
                return "background";
            }
        }

        class ImmediateState : SceneStateManager.StatePrototype
        {
            public FadeEvent fade;

            public string GetName()
            {
                return "background";
            }

            /// <summary>
            /// Captures the old and new backgrounds and the total fade duration in seconds. The
            /// duration is split evenly between the fade-out and the fade-in.
            /// </summary>
            public class FadeEvent
            {
                public BackgroundState from, to;
                public float time;
            }
        }

        enum FadeState
        {
            FADE_NONE,
            FADE_OUT,
            FADE_IN,
        }


        /// <summary>
        /// m_fadeTime counts down from 1 to 0 within each phase, at m_fadeSpeed per second.
        /// </summary>
        FadeState m_fadeState;
        float m_fadeTime;
        float m_fadeSpeed;
        BackgroundState m_fadeToBackground;


        /// <summary>
        /// The name is upper-cased and parsed into EFFECT_TYPE. If the name is unknown, the parse
        /// throws inside the try, EffectOn is never called, and the current effect stays in place.
        /// </summary>
        void ChangeEffect(string name = "normal")
        {
            var mode = CameraManager.EFFECT_TYPE.NORMAL;
            try
            {
                mode = (CameraManager.EFFECT_TYPE)System.Enum.Parse(typeof(CameraManager.EFFECT_TYPE), name.ToUpper());
                (SingletonMonoBehaviour<CameraManager>.Instance).EffectOn(CameraManager.CAMERA_TYPE.BACKGROUND, mode, true);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when the command name belongs to this module and false otherwise, so the
        /// caller can offer the command to other responders.
        /// </summary>
        public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
        {
            switch (name)
            {
                case "background":
                    {
                        var ps = state.Permanent<PermanentState>();
                        var value = new BackgroundState();
                        // A fresh BackgroundState starts with an empty variants dictionary, so a
                        // background command discards the variables set for the previous
                        // background.
                        value.type = args.Count > 0 ? args[0] : null;

                        // for fade
                        if (ps.fadeTime > 0 && value.type != ps.value.type)
                        {
                            state.Immediate<ImmediateState>().fade = new ImmediateState.FadeEvent
                            {
                                from = ps.value,
                                to = value,
                                time = ps.fadeTime
                            };
                        }
                        ps.value = value;
                    }
                    break;

                case "background_effect":
                    state.Permanent<PermanentState>().effect = args.Count > 0 ? args[0] : null;
                    break;

                case "background_fade_time":
                    float fadeTime = 0;
                    if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
                    {
                        // Parses with the invariant culture, so "0.5" is read the same way under
                        // every locale. Text that fails to parse leaves fadeTime at 0, which
                        // disables fading.
                        float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out fadeTime);
                    }
                    state.Permanent<PermanentState>().fadeTime = fadeTime;
                    break;

                case "background_set_var":
                    if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
                    {
                        // A set_var with only a key stores a null value for that key.
                        state.Permanent<PermanentState>().value.variants[args[0]] = args.Count > 1 ? args[1] : null;
                    }
                    break;

                default:
                    return false;
            }

            return true;
        }

        void SetBackground(BackgroundState state)
        {
            // A null state or an empty type removes the background object instead of adding one.
            if (state == null || string.IsNullOrEmpty(state.type))
            {
                CanvasManager.RemoveObject("background");
                return;
            }

            CanvasManager.AddObject("background", state.type);
            CanvasManager.SetColor("background", Color.white);

            CanvasManager.Reorder("background", null);

            foreach(var var in state.variants)
            {
                CanvasManager.SetObjectVar("background", var.Key, var.Value);
            }
        }

        /// <summary>
        /// Cancels a running fade. When the thread is playing, it jumps straight to the target
        /// background; otherwise it only stops the fade.
        /// </summary>
        public override void Force(bool playing)
        {
            if (m_fadeState != FadeState.FADE_NONE)
            {
                if(playing)
                {
                    SetBackground(m_fadeToBackground);
                }
                m_fadeState = FadeState.FADE_NONE;
            }
        }

        public override void OnUpdate()
        {
            if (m_fadeState != FadeState.FADE_NONE)
            {
                // Example: with m_fadeSpeed 2 and a 0.1 s frame, m_fadeTime drops by 0.2.
                m_fadeTime -= (m_fadeSpeed * Time.deltaTime);

                Color color = Color.white;
                switch(m_fadeState)
                {
                    case FadeState.FADE_IN:
                        if (m_fadeTime < 0)
                        {
                            m_fadeTime = 0;
                            m_fadeState = FadeState.FADE_NONE;

                            color = Color.white;
                        }
                        else
                        {
                            // During the fade-in, brightness rises from black toward full white as
                            // m_fadeTime falls to 0.
                            color = Color.white * (1 - m_fadeTime);
                        }
                        break;

                    case FadeState.FADE_OUT:
                        // When the fade-out ends, the target background is swapped in while the
                        // screen is black, and the phase restarts at 1 for the fade-in.
                        if (m_fadeTime < 0)
                        {
                            m_fadeTime = 1;
                            m_fadeState = FadeState.FADE_IN;

                            // change background
                            SetBackground(m_fadeToBackground);

                            color = Color.black;
                        }
                        else
                        {
                            color = Color.white * m_fadeTime;
                        }
                        break;
                }


                // Multiplying Color.white also scales alpha, so alpha is forced back to 1: only
                // the RGB values darken, and the background never turns transparent.
                color.a = 1;
                CanvasManager.SetColor("background", color);
            }
        }

        public override bool IsReady()
        {
            return m_fadeState == FadeState.FADE_NONE;
        }

        public override void Init()
        {
            ChangeEffect("normal");
            m_fadeState = FadeState.FADE_NONE;
        }

        /// <summary>
        /// applied_ records what is currently on screen; each change is written back into it so the
        /// next call pushes only new differences.
        /// </summary>
        public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
        {
            var ps = state_.Permanent<PermanentState>();
            var appliedState = applied_.Permanent<PermanentState>();
            var imm = state_.Immediate<ImmediateState>();

            if (!string.Equals(ps.effect, appliedState.effect))
            {
                if (!string.IsNullOrEmpty(ps.effect))
                {
                    ChangeEffect(ps.effect);
                }
                else
                {
                    ChangeEffect();
                }
                appliedState.effect = ps.effect;
            }

            if (!string.Equals(ps.value.type, appliedState.value.type))
            {
                // With a fade pending, the visible switch is left to the fade setup below and
                // OnUpdate, but appliedState is still updated here.
                if(imm.fade == null)
                {
                    SetBackground(ps.value);
                }
                appliedState.value = Clone(ps.value);
            }

            // Only variables whose values differ from the applied ones are sent. A key removed
            // from ps is never cleared on screen, because only the keys present in ps are visited.
            foreach (var var in ps.value.variants)
            {
                string value;
                if(appliedState.value.variants.TryGetValue(var.Key, out value) && value == var.Value)
                {
                    continue;
                }
                if (imm.fade == null)
                {
                    CanvasManager.SetObjectVar("background", var.Key, var.Value);
                }
                appliedState.value.variants[var.Key] = var.Value;
            }

            if (imm.fade != null)
            {
                // With no previous background there is nothing to fade out, so the target is shown
                // at once, tinted black, and faded in.
                if (string.IsNullOrEmpty(imm.fade.from.type))
                {
                    m_fadeState = FadeState.FADE_IN;
                    SetBackground(imm.fade.to);
                    CanvasManager.SetColor("background", Color.black);
                    m_fadeToBackground = Clone(imm.fade.to);
                }
                else
                {
                    m_fadeState = FadeState.FADE_OUT;
                    SetBackground(imm.fade.from);
                    m_fadeToBackground = Clone(imm.fade.to);
                }
                m_fadeTime = 1;
                // Each phase runs from 1 to 0, so 2/time makes the whole fade last time seconds.
                // For example, time 1 gives 0.5 s out and 0.5 s in.
                m_fadeSpeed = 2.0f / imm.fade.time;
            }
        }

        /// <summary>
        /// Both the permanent and the immediate state are restored from the same JSON text.
        /// </summary>
        public override void StateFromJSON(string json, SceneStateManager.State state)
        {
            state.permanent.FromJson<PermanentState>(json);
            state.immediate.FromJson<ImmediateState>(json);
        }
    }
}
