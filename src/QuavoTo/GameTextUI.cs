/*
 * Shows one line of dialogue: a speaker-name box and a body text, which can be revealed letter by
 * letter. The reveal is an iTween value tween named "typeLetters" that sends a growing character
 * count to onTypeLetter. RichParser strips the rich-text tags once, then rebuilds a correctly
 * tagged prefix for each count. Font size comes from the saved "useBigFont" preference, and the
 * transparency of the two background images comes from user data. The tween is stopped by name
 * when the text completes, when plain text is set and when the object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    public class GameTextUI : GNUIGameComponent
    {

        [SerializeField]
        RectTransform speakerBox;

        [SerializeField]
        UnityEngine.UI.Text speakerName;

        [SerializeField]
        public UnityEngine.UI.Text context;

        private bool UseTypeAnimation;

        public static int bigFontSize = 34;

        public static int smallFontSize = 30;

        public UnityEngine.UI.Image textbg;
        public UnityEngine.UI.Image speakerbg;

        private bool typeWriting;

        /// <summary>
        /// Stored as the int 1 or 0. The first read of a missing key writes 0, so the key exists
        /// afterwards.
        /// </summary>
        public static bool useBigFont
        {
            get {
                if (PlayerPrefs.HasKey("useBigFont"))
                {
                    return PlayerPrefs.GetInt("useBigFont") == 1;
                }
                else
                {
                    PlayerPrefs.SetInt("useBigFont", 0);
                    PlayerPrefs.Save();
                    return false;
                }
            }
            set {
                PlayerPrefs.SetInt("useBigFont", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public bool TypeWriting
        {
            get
            {
                return this.typeWriting;
            }
        }

        public override void Init()
        {
            base.Init();
            SetSpeakerName("");
            SetContext("", false);
            var imgs = GetComponentsInChildren<UnityEngine.UI.Image>(true).ToList();
            if (!textbg)
            {
                textbg = imgs.FirstOrDefault(img => img.name == TXT_BG);
            }
            if (!speakerbg)
            {
                speakerbg = imgs.FirstOrDefault(img => img.name == SPEAKER_BG);
            }
            dialogBoxAlpha = SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DialogBoxAlpha;
            // Font size is applied only here, so a later change to useBigFont shows after the next
            // Init.
            context.fontSize = useBigFont ? bigFontSize : smallFontSize;
        }

        void OnDestroy()
        {
            iTween.StopByName("typeLetters");
        }

        void Update()
        {
        }

        public void OnPause()
        {
            SingletonMonoBehaviour<GameManager>.Instance.Pause();
        }

        public void SetSpeakerName(string name)
        {
            if (name != null && name.Length > 0)
            {
                // Names shorter than ten characters are padded with spaces to ten, giving the box
                // a minimum width; "Ann" becomes "Ann" followed by seven spaces.
                if (name.Length < 10)
                {
                    name = name.PadRight(10);
                }
                speakerBox.gameObject.SetActive(true);
                speakerName.text = name;
                AdjustSpeakerBox();
            }
            else
            {
                speakerBox.gameObject.SetActive(false);
            }
        }

        void AdjustSpeakerBox()
        {
            // Only the width follows the name's preferred width; the height is kept.
            speakerBox.sizeDelta = new Vector2(speakerName.preferredWidth, speakerBox.sizeDelta.y);
        }

        void onTypeLetter(int index)
        {
            // index is the number of plain characters to show. Empty text, or a count at or past
            // the end, finishes the reveal.
            if (richParser.Length > 0 && index < richParser.Length)
            {
                context.text = richParser.GetText(index);
            }
            else
            {
                onTypeLetterEnd();
            }
        }

        public void CompleteTypeAnimation()
        {
            iTween.StopByName("typeLetters");
            // Stopping the tween first keeps it from overwriting the full text written next.
            onTypeLetterEnd();
        }

        void onTypeLetterEnd()
        {
            context.text = richParser.GetText(richParser.Length);
            this.typeWriting = false;
        }

        void StartTypeAnimation(float speed)
        {
            typeWriting = true;
            // Duration grows with the text length: 200 characters at the default speed of 0.01
            // give 2 seconds. The name lets StopByName cancel the tween.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", richParser.Length, "time", richParser.Length * speed, "onupdate", "onTypeLetter", "oncomplete", "onTypeLetterEnd", "name", "typeLetters"));
        }

        public void SetContext(string text, bool animated, float speed = 0.01f)
        {
            if (UseTypeAnimation)
            {
                if (!animated)
                {
                    // Stops any running reveal so it cannot overwrite the text set on the next
                    // line.
                    iTween.StopByName("typeLetters");
                    context.text = text;
                }
                else
                {
                    richParser = new RichParser(text);
                    // Kept so that RestartAnimation can replay the reveal of the same richParser
                    // from zero.
                    lastSpeed = speed;
                    StartTypeAnimation(speed);
                }
            }
            else
            {
                context.text = text;
            }
        }

        public void RestartAnimation()
        {
            if (UseTypeAnimation)
            {
                StartTypeAnimation(lastSpeed);
            }
        }

        void SetImgAlpha(UnityEngine.UI.Image img, float alpha)
        {
            if (!img)
            {
                return;
            }
            // Clamped to the range 0 to 1: 1.5 becomes 1 and -0.2 becomes 0.
            alpha = Math.Max(Math.Min(alpha, 1), 0);
            var c = img.color;
            c.a = alpha;
            img.color = c;
        }

        void UpdateBoxAlpha()
        {
            // SetImgAlpha skips images that are missing.
            SetImgAlpha(textbg, _alpha);
            SetImgAlpha(speakerbg, _alpha);
        }

        float _alpha = 1;

        public float dialogBoxAlpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                // The setter applies the value at once. Init assigns it from user data, so both
                // images are updated there.
                _alpha = value;
                UpdateBoxAlpha();
            }
        }

        private const string TXT_BG = "textbg";

        private const string SPEAKER_BG = "speakerbg";

        private RichParser richParser;

        private float lastSpeed;

        /// <summary>
        /// Text holds the plain text with tags removed. Each Tag records its open and close strings
        /// and its start and end positions in that plain text.
        /// </summary>
        public class RichParser
        {
            public string Text;
            private List<Tag> tags;

            public int Length
            {
                get
                {
                    return Text.Length;
                }
            }

            public RichParser(string text)
            {
                Text = text;
                tags = new List<Tag>();
                int i = -1;
                while (true)
                {
                    // After a tag is removed, i is moved back by its length, so the next search
                    // resumes at the character that followed it. For "a<b>c</b>" the result is
                    // Text "ac" and one tag with from 1, to 2.
                    i = Text.IndexOf('<', i + 1);
                    if (i < 0) break;
                    int from = i;
                    i = Text.IndexOf('>', i + 1);
                    // A '<' with no later '>' ends parsing, and the rest stays as it is.
                    if (i < 0) break;
                    int count = i + 1 - from;
                    // Closed tag
                    if (Text[from + 1] == '/')
                    {
                        // A closing tag pairs with the most recent tag that is still open. A
                        // closing tag with no partner is left in the text, and i is not moved back
                        // for it.
                        bool paired = false;
                        for (int j = tags.Count - 1; j >= 0; j--)
                        {
                            if (tags[j].to >= 0) continue;
                            tags[j].to = from;
                            tags[j].close = Text.Substring(from, count);
                            paired = true;
                            break;
                        }
                        if (!paired) continue;
                    }
                    // Opened tag
                    else tags.Add(new Tag { open = Text.Substring(from, count), from = from, to = -1 });
                    // Remove formatting tag from text
                    Text = Text.Remove(from, count);
                    i -= count;
                }
            }

            public string GetText(int length)
            {
                // A count of zero or less gives an empty string, and a count past the end is
                // clamped to Length.
                if (length <= 0) return "";
                if (length > Length) length = Length;
                string result = Text.Substring(0, length);
                // Tags are inserted from last to first. Later tags start at or after earlier ones,
                // so the plain-text positions of the earlier tags stay valid. For "a<b>c</b>",
                // GetText(2) gives "ac", then "ac</b>", then "a<b>c</b>", while GetText(1) gives
                // just "a".
                for (int i = tags.Count - 1; i >= 0; i--)
                {
                    if (tags[i].from < length)
                    {
                        if (tags[i].to >= 0)
                        {
                            // the inner tags, put in already, move this one's end on
                            int to = tags[i].to > length ? length : tags[i].to, at = to;
                            for (int j = i + 1; j < tags.Count; j++)
                                if (tags[j].from < to) at += tags[j].open.Length + tags[j].close.Length;
                            result = result.Insert(at, tags[i].close);
                        }
                        result = result.Insert(tags[i].from, tags[i].open);
                    }
                }
                // Hide unreached word
                if (length < Length && !char.IsWhiteSpace(Text[length - 1]) && !char.IsWhiteSpace(Text[length]))
                {
                    result = result.Insert(result.Length, "<color=#00000000>");
                    for (int i = length; i <= Length; i++)
                    {
                        // Hide until end of word
                        if (i == Length || char.IsWhiteSpace(Text[i]))
                        {
                            result = result.Insert(result.Length, Text.Substring(length, i - length));
                            break;
                        }
                    }
                    result = result.Insert(result.Length, "</color>");
                }
                return result;
            }

            class Tag
            {
                public int from;
                public int to;
                public string open;
                public string close;
            }
        }
    }
}
