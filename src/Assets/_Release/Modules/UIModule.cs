/*
 * Drives the dialogue UI from commands. ApplyCommandToState records speaker, text and visibility
 * in a permanent state, and popups, fades, flashes, quakes and text restarts in an immediate
 * state. ApplyState pushes only changed permanent fields to GameUIManager and then fires the
 * immediate effects. While a popup is open, IsReady returns false until the popup's callback or
 * Force clears the busy flag. Speaker names can be swapped for nicknames read lazily from the
 * canvas XML resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using UnityEngine;

namespace QuavoTo 
{
    public class UIModule : ModuleBase<UIModule>
    {
        internal class PermanentState : SceneStateManager.StatePrototype
        {
            public string speakerName;
            public string text;
            public bool textHidden = true;
            public bool uiHidden;

            public string GetName()
            {
                return "ui";
            }
        }
        
        /// <summary>
        /// A null fade, popup or quake, or a false flag, means nothing to do.
        /// </summary>
        internal class ImmediateState : SceneStateManager.StatePrototype
        {
            public bool restartTextAnimation;
            public PopupEvent popup;
            public FadeScreenUI.FADE_TYPE? fade;
            public bool flash;
            public QuakeEvent quake;

            public string GetName()
            {
                return "ui";
            }

            public class QuakeEvent
            {
                public CameraManager.QUAKE_TYPE type = CameraManager.QUAKE_TYPE.HORIZONTAL;
                public float duration = 0.3f;
                public float strength = 0.3f;
            }
            public class PopupEvent
            {
                public string title;
                public string content;
            }
        }
        
        public UIModule()
        {
        }

        public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
        {
            switch (name)
            {
            case "content":
                {
                    // content needs at least two arguments, speaker then text; fewer throws on the
                    // index.
                    state.Permanent<PermanentState>().speakerName = args[0];
                    state.Permanent<PermanentState>().text = args[1];
                    state.Permanent<PermanentState>().textHidden = false;
                    // Requested even when the text is unchanged, so repeating a line replays its
                    // animation.
                    state.Immediate<ImmediateState>().restartTextAnimation = true;
                }
                break;

            case "hide_text":
                {
                    // No argument hides the text; a non-boolean argument shows it, since ParseBool
                    // then falls back to false.
                    state.Permanent<PermanentState>().textHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
                }
                break;

            case "hide_ui":
                {
                    state.Permanent<PermanentState>().uiHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
                }
                break;

            case "popup":
                {
                    // Two plain arguments and the named forms give the same popup; a missing value
                    // stays null.
                    var ns = NamedArgs(args, 0, "title", "content");
                    var r = new ImmediateState.PopupEvent();
                    ns.TryGetValue("title", out r.title);
                    ns.TryGetValue("content", out r.content);

                    state.Immediate<ImmediateState>().popup = r;
                    SceneStateManager.RequestApply();
                }
                break;

            case "flash":
                {
                    state.Immediate<ImmediateState>().flash = true;
                }
                break;

            case "fadein":
                {
                    state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.IN;
                }
                break;

            case "fadeout":
                {
                    state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.OUT;
                }
                break;

            case "quake":
                {
                    var p = new ImmediateState.QuakeEvent();
                    // The defaults (horizontal, 0.3 s, strength 0.3) are kept unless all three
                    // arguments are given. Any "v" in the second argument picks vertical. A
                    // non-numeric duration or strength throws from Convert.ToSingle.
                    if(args.Count > 2)
					{
						p.duration = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
						p.type = args[1].Contains("v") ? CameraManager.QUAKE_TYPE.VERTICAL : CameraManager.QUAKE_TYPE.HORIZONTAL;
						p.strength = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                    }
                    state.Immediate<ImmediateState>().quake = p;
                }
                break;

            default:
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only clears the busy flag so IsReady reports ready again; nothing else is touched.
        /// </summary>
        public override void Force(bool playing)
        {
            if (m_busyMsgBox)
                m_busyMsgBox = false;            
        }

        /// <summary>
        /// Dropping the map makes the next speaker change reload it.
        /// </summary>
        public override void Init()
        {
          m_busyMsgBox = false;
          m_legacyNicknames = null;
        }

        public override bool IsReady()
        {
          return !m_busyMsgBox;
        }

        /// <summary>
        /// The map is created before any early return, so a missing or broken resource leaves it
        /// empty and it is not reloaded. Only character elements directly under a root named canvas
        /// that have both a name and a nickname are kept. With XmlResolver set to null, the parser
        /// fetches no external resources.
        /// </summary>
        private void LoadLegacyNicknames()
        {
            m_legacyNicknames = new Dictionary<string, string>();
            var xml = ResourcesProvider.LoadText("canvas");
            if (string.IsNullOrEmpty(xml))
                return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try {
                doc.LoadXml(xml);
                var canvas = doc.DocumentElement;
                if (canvas == null || canvas.Name != "canvas")
                    return;

                var characters = canvas.SelectNodes("character");
                foreach (XmlElement elem in characters) {
                    var name = elem.GetAttribute("name");
                    var nickname = elem.GetAttribute("nickname");
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(nickname))
                        m_legacyNicknames[name] = nickname;
                }
            } catch (XmlException)
            {
            }
        }

        public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
        {
            var uiState = state_.Permanent<PermanentState>();
            var applied = applied_.Permanent<PermanentState>();
            
            if (!string.Equals(uiState.text, applied.text))
            {
                // Player-name placeholders are replaced on each change; a null result shows empty
                // text.
                var t = GameManager.ReplacePlayerName(uiState.text);
                SingletonMonoBehaviour<GameUIManager>.Instance.ChangeText(t != null ? t : string.Empty, true);
                applied.text = uiState.text;
            }

            if (!string.Equals(uiState.speakerName, applied.speakerName))
            {
                var n = uiState.speakerName;
                if (m_legacyNicknames == null)
                    LoadLegacyNicknames();

                string nickname = null;
                // An empty speaker skips the nickname lookup and name replacement and is passed on
                // unchanged.
                if (!string.IsNullOrEmpty(uiState.speakerName)) {
                    m_legacyNicknames.TryGetValue(uiState.speakerName, out nickname);
                    n = GameManager.ReplacePlayerName(nickname != null ? nickname : n);
                }

                SingletonMonoBehaviour<GameUIManager>.Instance.ChangeSpeakerText(n);
                applied.speakerName = uiState.speakerName;
            }

            if (uiState.textHidden != applied.textHidden)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.TextBoxHidden = uiState.textHidden;
                applied.textHidden = uiState.textHidden;
            }

            if (uiState.uiHidden != applied.uiHidden)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.UIHidden = uiState.uiHidden;
                applied.uiHidden = uiState.uiHidden;
            }
            
            var immediate = state_.Immediate<ImmediateState>();

            if (immediate.popup != null)
            {
                // Set before opening so IsReady turns false at once; the confirm callback clears
                // it.
                m_busyMsgBox = true;
                SingletonMonoBehaviour<GameUIManager>.Instance.OpenPopupConfirm(immediate.popup.title, immediate.popup.content, () =>
                    {
                        m_busyMsgBox = false;
                    });
            }

            if (immediate.fade != null)
            {
                // Fades triggered here always last 0.5 s.
                SingletonMonoBehaviour<GameUIManager>.Instance.FadeScreen.Fade(immediate.fade.Value, 0.5f);
            }

            if (immediate.flash)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.FadeScreen.Flash();
            }

            if (immediate.quake != null)
            {              
                SingletonMonoBehaviour<CameraManager>.Instance.Quake(immediate.quake.duration, immediate.quake.type, immediate.quake.strength);
            }

            if (immediate.restartTextAnimation)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.RestartTextAnimation();
            }
        }

        public override void StateFromJSON(string json, SceneStateManager.State state)
        {
            state.permanent.FromJson<PermanentState>(json);
            state.immediate.FromJson<ImmediateState>(json);
        }
        /// <summary>
        /// Null until the first speaker change after Init.
        /// </summary>
        private Dictionary<string, string> m_legacyNicknames;
        private bool m_busyMsgBox;
    }
}
