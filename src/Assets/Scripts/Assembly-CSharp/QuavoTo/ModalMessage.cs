/*
 * Shows a message with an OK button and, only when Data supplies cbCancel, a cancel button. The
 * text and callbacks are read one frame after Init. OnOK and OnCancel each clear the other
 * button's callback, so when OnFinal runs, only the chosen callback fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Linq;
using QuavoTo;

namespace QuavoTo
{
	public class ModalMessage : GNUIModal
	{
		[SerializeField]
		private Text m_Message;

		#region Callback
		private Action cbOk = null;
		private Action cbCancel = null;
		#endregion

		private Transform btnCancel;
        private Button BtnBlock;

        private const string BTN_BLOCK = "block";

		private void Awake()
		{	
			btnCancel = elements.FirstOrDefault(e => e.name == "cancel");
			if(btnCancel) btnCancel.gameObject.SetActive(false);

            BtnBlock = transform.Child<Button>(BTN_BLOCK);
            if (BtnBlock)
            {
                BtnBlock.onClick.AddListener(OnCancel);
            }
		}

		public override void Init()
		{
			base.Init();
			m_Message.text = string.Empty;
		}

		/// <summary>
		/// If the modal closes without either button being pressed, both callbacks run, cancel
		/// first.
		/// </summary>
		public override void OnFinal()
		{
			base.OnFinal();
			if (cbCancel != null)
			{
				cbCancel();
			}
			if (cbOk != null)
			{
				cbOk();
			}
		}

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();
			
			// Cleared first so that callbacks from an earlier showing do not carry over.
			cbOk = null;
			cbCancel = null;
			if(Data != null)
			{
				if (Data.ContainsKey ("cbOk"))
					cbOk = (Action)Data["cbOk"];

				if(Data.ContainsKey("cbCancel"))	{
					cbCancel = (Action)Data["cbCancel"];
					if(btnCancel) btnCancel.gameObject.SetActive(true);
				}

				if(Data.ContainsKey("message"))
					m_Message.text = (string)Data["message"];
			}
		}

		public void OnOK()
		{
			cbCancel = null;
			Hide ();
		}

		public void OnCancel()
		{
			cbOk = null;
			Hide ();
		}
	}
}
