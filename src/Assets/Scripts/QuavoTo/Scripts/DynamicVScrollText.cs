using System;
using UnityEngine;

namespace Mosframe
{
    /**
     * Vertical scroll view of text lines (the story log of ModalGameStory):
     * Load(text) makes one clone of itemPrototype (a DynamicScrollTextItem) per line of the text.
     **/
    public class DynamicVScrollText : DynamicVScrollView
    {
        // called when the screen size changes (the list is laid out for the old size)
        public Action windowResizeEvent;

        private string[] m_Lines = new string[0];

        private int m_ScreenWidth;
        private int m_ScreenHeight;

        public void Load(string text)
        {
            m_Lines = string.IsNullOrEmpty(text) ? new string[0] : text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            totalItemCount = m_Lines.Length;
            refresh();
        }

        protected override void updateItem(int index, RectTransform item)
        {
            var textItem = item.GetComponent<DynamicScrollTextItem>();
            if (textItem != null && textItem.line != null)
            {
                textItem.line.text = m_Lines[index];
            }
            base.updateItem(index, item);
        }

        protected override float itemSize(int index, RectTransform item)
        {
            var textItem = item.GetComponent<DynamicScrollTextItem>();
            float size = base.itemSize(index, item);
            if (textItem != null && textItem.line != null)
            {
                size = Mathf.Max(size, textItem.line.preferredHeight);
            }
            return size;
        }

        void Update()
        {
            if (m_ScreenWidth == 0 && m_ScreenHeight == 0)
            {
                m_ScreenWidth = Screen.width;
                m_ScreenHeight = Screen.height;
                return;
            }
            if (m_ScreenWidth != Screen.width || m_ScreenHeight != Screen.height)
            {
                m_ScreenWidth = Screen.width;
                m_ScreenHeight = Screen.height;
                if (windowResizeEvent != null)
                {
                    windowResizeEvent();
                }
            }
        }
    }
}
