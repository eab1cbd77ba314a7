/*
 * Turns sound commands into state and plays them. ApplyCommandToState records music and ambient
 * choices in a permanent state and voices and effects in an immediate state. ApplyState compares
 * the permanent part with the applied copy, so a track restarts only when its name changes, and
 * plays the immediate lists every time it runs. Clips come from three SharedSounds caches created
 * in Init, which has to run before ApplyState.
 */
using System.Collections.Generic;

using UnityEngine;

namespace QuavoTo 
{
    public class SoundModule : ModuleBase<SoundModule>
    {
        /// <summary>
        /// Cache size limits; ambient tracks are loaded through the BGM cache too.
        /// </summary>
        private static readonly int BGMCacheCount = 3;
        private static readonly int SFXCacheCount = 5;
        private static readonly int VoicesCount = 1;
        private static readonly float SeStopFade = 0.5f;
        private static readonly float BGMFade = 0.5f;
        private static readonly float AmbFade = 0.5f;

        /// <summary>
        /// Long-lived settings, diffed against the applied copy on each ApplyState.
        /// </summary>
        internal class PermanentState : SceneStateManager.StatePrototype
        {
            public string bgm;
            public float bgmFadeTime = BGMFade;
            public bool bgmLoop = true;
            public string ambient;

            public string GetName()
            {
                return "sound";
            }
        }

        /// <summary>
        /// One-shot requests: the stop flags silence a channel first, then the listed clips are
        /// played in order.
        /// </summary>
        internal class ImmediateState : SceneStateManager.StatePrototype
        {
            public List<string> voices = new List<string>();
            public bool voiceStop = false;
            public List<string> soundEffects = new List<string>();
            public bool soundEffectsStop = false;

            public string GetName()
            {
                return "sound";
            }
        }

        private SharedSounds m_sharedBgm;
        private SharedSounds m_sharedSfx;
        private SharedSounds m_sharedVoices;

        public SoundModule()
        {
        }

        /// <summary>
        /// Each cache is created only once, so a repeated Init keeps clips that are already loaded.
        /// </summary>
        public override void Init()
        {
            if (m_sharedBgm == null)
            {
                m_sharedBgm = new SharedSounds();
                m_sharedBgm.LimitCount = BGMCacheCount;
            }
            if (m_sharedSfx == null)
            {
                m_sharedSfx = new SharedSounds();
                m_sharedSfx.LimitCount = SFXCacheCount;
            }
            if (m_sharedVoices == null)
            {
                m_sharedVoices = new SharedSounds();
                m_sharedVoices.LimitCount = VoicesCount;
            }
        }

        public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
        {
            switch (name)
            {
            case "bgm_fade_time":
                {
                    // A missing or unparsable time falls back to BGMFade.
                    state.Permanent<PermanentState>().bgmFadeTime = (args.Count > 0 ? ParseFloat(args[0], BGMFade) : BGMFade);
                }
                break;

            case "ambient":
                {
                    // No argument stores null, which ApplyState treats as stopping the ambient
                    // channel.
                    state.Permanent<PermanentState>().ambient = args.Count > 0 ? args[0] : null;
                }
                break;

            case "bgm":
                {
                    state.Permanent<PermanentState>().bgm = args.Count > 0 ? args[0] : null;
                }
                break;

            case "se":
                {
                    // Empty names are ignored instead of being queued.
                    if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
                        state.Immediate<ImmediateState>().soundEffects.Add(args[0]);
                }
                break;

            case "se_stop":
                {
                    // Clearing first means only effects queued after se_stop in the same state are
                    // played, after the stop.
                    state.Immediate<ImmediateState>().soundEffects.Clear();
                    state.Immediate<ImmediateState>().soundEffectsStop = true;
                }
                break;

            case "voice":
                {
                    if (args.Count > 0 && !string.IsNullOrEmpty(args[0]))
                        state.Immediate<ImmediateState>().voices.Add(args[0]);
                }
                break;

            case "voice_stop":
                {
                    state.Immediate<ImmediateState>().voices.Clear();
                    state.Immediate<ImmediateState>().voiceStop = true;
                }
                break;

            default:
                return false;
            }
            return true;
        }

        public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
        {
            var soundState = state_.Immediate<ImmediateState>();
            var change = state_.Permanent<PermanentState>();
            var applied = applied_.Permanent<PermanentState>();

            // bgmLoop is only recorded; playback below always uses REPEAT.
            if (change.bgmLoop != applied.bgmLoop)
            {
                applied.bgmLoop = change.bgmLoop;
                // do nothing
            }

            if (!string.Equals(change.ambient, applied.ambient))
            {
                // A clip that fails to load stops the channel instead of leaving the old track
                // playing.
                if (!string.IsNullOrEmpty(change.ambient))
                {
                    var clip = m_sharedBgm.Load(change.ambient);
                    if (clip != null)
                        AudioManager.Play(clip, ambChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.SFX, AmbFade);
                    else
                        AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
                }
                else
                {
                    AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
                }
                applied.ambient = change.ambient;
            }

            if (!string.Equals(change.bgm, applied.bgm))
            {
                if (!string.IsNullOrEmpty(change.bgm))
                {
                    var clip = m_sharedBgm.Load(change.bgm);
                    if (clip != null)
                        AudioManager.Play(clip, bgmChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM, change.bgmFadeTime);
                    else
                        AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, change.bgmFadeTime);
                }
                else
                {
                    // The requested fade time is used for stopping as well as for starting.
                    AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, change.bgmFadeTime);
                }
                // Recorded even when loading failed, so the same name is not retried until it
                // changes.
                applied.bgm = change.bgm;
            }

            if (soundState.voiceStop)
                AudioManager.Stop(AudioGroup.GroupType.VOICE, voiceChannel, 0);

            // A new voice first cuts the current one; several voices in one apply are all played
            // after that single stop.
            if (soundState.voices.Count > 0 || soundState.voiceStop)
                AudioManager.Stop(AudioGroup.GroupType.VOICE, voiceChannel, 0);
            foreach (var item in soundState.voices)
            {
                AudioManager.Play(m_sharedVoices.Load(item), voiceChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.VOICE, 0);
            }

            if (soundState.soundEffectsStop)
                AudioManager.Stop(AudioGroup.GroupType.SFX, seChannel, 0);
            foreach (var item in soundState.soundEffects)
            {
                AudioManager.Play(m_sharedSfx.Load(item), seChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.SFX, 0);
            }
        }

        /// <summary>
        /// Both parts are read from the same JSON text.
        /// </summary>
        public override void StateFromJSON(string json, SceneStateManager.State state)
        {
            state.permanent.FromJson<PermanentState>(json);
            state.immediate.FromJson<ImmediateState>(json);
        }

        /// <summary>
        /// Ambient and sfx are separate channels within the SFX group.
        /// </summary>
        private static string ambChannel = "ambient";
        private static string bgmChannel = "music";
        private static string voiceChannel = "voice";
        private static string seChannel = "sfx";
    }
}
