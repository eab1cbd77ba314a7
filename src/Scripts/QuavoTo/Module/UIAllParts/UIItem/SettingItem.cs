/*
 * Settings row that shows a title and runs a callback from Data when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class SettingItem : GNUIComponent
	{
		[SerializeField]
		Text m_Title = null;

		private System.Action m_OnClick;

		public void onClick()
		{
			if(m_OnClick != null) { m_OnClick(); }
		}

		public override void Init ()
		{
			base.Init();
			SetTitle("");
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();

			// Cleared first so a reused row keeps no old callback. The row needs both OnClick and
			// title; without them it stays inert and keeps its previous title.
			m_OnClick = null;
			if(Data != null && Data.ContainsKey("OnClick") && Data.ContainsKey("title"))
			{
				m_OnClick = (System.Action)Data["OnClick"];
				var title = (string)Data["title"];
				SetTitle(title);
			}
		}

		public void SetTitle(string title)
		{
			if(m_Title) { m_Title.text = title; }
		}
	}
}
