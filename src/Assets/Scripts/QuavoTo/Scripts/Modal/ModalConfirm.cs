/*
 * Confirmation dialog. ExecuteAfterOneFrame reads the message, an optional title and the OK
 * callback from Data, and OnOK runs that callback, when set, before hiding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalConfirm : GNUIModal
    {
        [SerializeField] private Text m_Message;
        [SerializeField] private Text m_Title;

        /// <summary>
        /// Stays null unless Data holds both "cbOk" and "message", in which case OnOK only hides
        /// the dialog.
        /// </summary>
        private System.Action cbOk;

        void Awake(){
		}
        
		/// <summary>
		/// Blanks both texts so that no stale content shows before ExecuteAfterOneFrame fills them.
		/// </summary>
		public override void Init()
		{
			base.Init();
            if(m_Message)
            {
                m_Message.text = string.Empty;
            }
            if(m_Title)
            {
                m_Title.text = string.Empty;
            }
		}        
		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();
            
			if (Data != null && Data.ContainsKey("cbOk") && Data.ContainsKey("message")) {
						
				if (m_Message != null) {
					m_Message.text = (string)Data ["message"];
				}
                
				if (m_Title != null && Data.ContainsKey("title")) {
					m_Title.text = (string)Data ["title"];
				}
				cbOk = (System.Action)Data ["cbOk"];

			}
		}
        
		/// <summary>
		/// ダイアログのOKボタンが押された
		/// </summary>
		public void OnOK(){
			// Yesボタンが押された時のみコールバックを実行する
			if (cbOk != null) {
				cbOk();
			}
			Hide();
		}
    }
}
