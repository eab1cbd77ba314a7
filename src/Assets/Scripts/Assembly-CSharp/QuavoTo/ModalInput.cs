/*
 * Shows a text-entry modal whose title, message, placeholder, starting text, OK callback,
 * validator and hide rule all come from the Data dictionary. Init copies those values in. It then
 * mirrors every edit of the input field into m_text and re-runs the validator, so the OK button is
 * enabled only while the validator accepts the current text. OnOk passes m_text to the callback
 * and hides the modal. OnCancel, which the block button also triggers, hides only when allowHide
 * is set. Show opens the modal through the in-game or the out-of-game UI manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
	public class ModalInput : GNUIModal
	{
		[SerializeField] private Text m_title;
		[SerializeField] private Text m_message;
		[SerializeField] private InputField m_inputField;

		[SerializeField] private Button m_okButton;
		private Button BtnBlock;

        private const string BTN_BLOCK = "block";

		/// <summary>
		/// Holds the latest text of the input field; OnOk passes this value, not the field itself,
		/// to the callback.
		/// </summary>
		private string m_text = string.Empty;
		private Action<string> cbOK;
		private Func<string,bool> validateFunc;
		/// <summary>
		/// When false, OnCancel and the block button leave the modal open, while OnOk still hides
		/// it.
		/// </summary>
		private bool allowHide = true;

		#region New component
		public override void Init() {
			base.Init();

			string title = string.Empty;
			string message = string.Empty;
			string placeHolder = string.Empty;
			string defaultValue = string.Empty;
			// A missing OK button reference means the serialized fields are unset, so Remap finds
			// them by child name and also wires the OK button to OnOk.
			if (!m_okButton) {
				Remap();
			}
			if (Data != null) {
				title = Data.ContainsKey ("title") ? (string)Data ["title"] : string.Empty;
				message = Data.ContainsKey ("message") ? (string)Data ["message"] : string.Empty;
				placeHolder = Data.ContainsKey ("placeholder") ? (string)Data ["placeholder"] : string.Empty;
				defaultValue = Data.ContainsKey ("defaultValue") ? (string)Data ["defaultValue"] : string.Empty;
				cbOK = Data.ContainsKey ("cbOk") ? (Action<string>)Data ["cbOk"] : null;
				validateFunc = Data.ContainsKey ("validateFunc") ? (Func<string,bool>)Data ["validateFunc"] : null;
				// Every key is optional, and a missing one keeps the default above; a present
				// value of another type makes its cast throw.
				allowHide = Data.ContainsKey ("allowHide") ? (bool)Data ["allowHide"] : true;
			}
			m_text = defaultValue;
			m_title.SetText(title);
			m_message.SetText (message);
			m_inputField.placeholder.GetComponent<Text> ().text = placeHolder;
			m_inputField.text = defaultValue;
			// Runs once before any edit so the OK button already matches the default value; for
			// example, an empty default with a validator that rejects empty text starts disabled.
			ValidateInputField();
			m_inputField.onValueChanged.AddListener (str => {
				m_text = m_inputField.text;
				ValidateInputField();
			});
            BtnBlock = transform.Child<Button>(BTN_BLOCK);
            if (BtnBlock)
            {
                BtnBlock.onClick.AddListener(OnCancel);
            }
		}

		private void ValidateInputField() {
			if (validateFunc != null) {
				if (validateFunc (m_text)) {
					m_okButton.interactable = true;
				} else {
					m_okButton.interactable = false;
				}
			} else {
				m_okButton.interactable = true;
			}

		}
		#endregion

		void Update() {
		}

		#region On Click Event

		public void OnOk(){
			if (cbOK != null) {
				cbOK (m_text);
			}
			Hide ();
		}

		public void OnCancel() {
			if (allowHide) {
				Hide ();
			}
		}
		#endregion

		public void Remap()
		{
			m_okButton = gameObject.GetComponentsInChildren<Button>(true).First(e => e.name == "m_okButton");
			m_okButton.onClick.AddListener (() => {
				OnOk();
			});

			m_title = gameObject.GetComponentsInChildren<Text>(true).First(e => e.name == "m_title");
			m_message = gameObject.GetComponentsInChildren<Text> (true).First (e => e.name == "m_message");
			m_inputField = gameObject.GetComponentsInChildren<InputField> (true).First (e => e.name == "m_inputField");
		}

		public static void Show(IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null) {
			if(GameManager.Instance.IsInGame)
				GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, callback, true);
			else
				UIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, callback, true);
		}
	}
}
