// Part of the stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Text with a size estimate, Image, RawImage).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    // No font rendering: a character is taken as 0.5 × fontSize wide and a line as lineSpacing × fontSize high; lines wrap at the rect width.
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_HorizontalWrap = true;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }

        string[] Lines => (m_Text ?? "").Replace("\r", "").Split('\n');
        float CharWidth => m_FontSize * 0.5f;

        public float preferredWidth
        {
            get { float w = 0; foreach (var l in Lines) w = Math.Max(w, l.Length * CharWidth); return w; }
        }

        public float preferredHeight
        {
            get
            {
                float width = m_HorizontalWrap && rectTransform != null ? rectTransform.rect.width : 0f;
                int n = 0;
                // Unity wraps at word boundaries using glyph widths; here a line is cut by
                // character count alone: 30 characters at fontSize 20 are 300 wide, so a 120-wide
                // rect gives 3 lines, 60 high at lineSpacing 1.
                foreach (var l in Lines)
                    n += width > 0 && l.Length > 0 ? Math.Max(1, (int)Math.Ceiling(l.Length * CharWidth / width)) : 1;
                return n * m_FontSize * m_LineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
