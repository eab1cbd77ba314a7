/*
 * Displays one history text entry and resizes the item to fit it, sizing the text area from the
 * wrap object's rect first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class GameHistoryItem : GNUIComponent
	{
		[SerializeField]
		GameObject m_Wrap;
		[SerializeField]
		Text	   m_Text;

		public override void Init()
		{
			base.Init();
			m_Text.SetText(string.Empty);
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			var wrapRect = m_Wrap.gameObject.GetComponent<RectTransform>();
			m_Text.gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(wrapRect.rect.height,wrapRect.rect.width);
			if(Data != null && Data.ContainsKey("text"))
			{
				var text = (string)Data["text"];
				m_Text.SetText(text);
				// The item's size takes the text's preferred height as x and the text width as y;
				// the text rect's height is then set to that preferred height.
				this.GetComponent<RectTransform>().sizeDelta = new Vector2(m_Text.preferredHeight,m_Text.rectTransform.sizeDelta.x);
				m_Text.rectTransform.sizeDelta = new Vector2(m_Text.rectTransform.sizeDelta.x,m_Text.preferredHeight);
			}
		}
	}
}
