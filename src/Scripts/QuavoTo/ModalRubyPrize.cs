/*
 * Shows a message modal with one OK button that runs a callback supplied in Data and then hides
 * itself; the title is optional.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuavoTo
{
	public class ModalRubyPrize : GNUIModal
	{
		[SerializeField]
		private Text m_Message;
		[SerializeField]
		private Text m_Title;

		private System.Action cbOk;

		private void Awake ()
		{
			
		}

		public override void Init ()
		{
			base.Init();
			this.m_Message.text = string.Empty;
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame();
			// The message and callback are applied only when both cbOk and message are present;
			// otherwise the text stays empty from Init and OK just hides the modal.
			if (null != this.Data && this.Data.ContainsKey("cbOk") && this.Data.ContainsKey("message")) {
				if (null != this.m_Message) {
					this.m_Message.text = (string)this.Data ["message"];
				}

				if (null != this.m_Title && this.Data.ContainsKey("title")) {
					this.m_Title.text = (string)this.Data ["title"];
				}

				this.cbOk = (System.Action)Data ["cbOk"];
			}
		}

		public void OnOK()
		{
			// The callback runs before Hide, while the modal is still shown.
			if (this.cbOk != null) {
				this.cbOk();
			}
			this.Hide ();
		}
	}
}
