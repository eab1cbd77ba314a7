/*
 * Tells the user they lack rubies and offers a button that opens the shop on its ruby tab. Init
 * fills any unassigned references by child name, wires the buttons and shows the shop header,
 * which OnDestroy closes again. The title is taken from Data one frame later and stays empty when
 * none is given.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
	public class ModalNotEnoughRuby : GNUIModal
	{
        // define string for search component

        private const string TITLE = "TxtTitle";
        private const string BTN_GET_MORE = "BtnGetMore";
        private const string BTN_CANCEL = "block";

        [SerializeField] private Text m_Title;
        [SerializeField] private Button BtnGetMore;
        [SerializeField] private Button BtnCancel;

        public override void Init()
        {
            base.Init();
            Remap();
            m_Title.text = string.Empty;

            if (BtnGetMore)
            {
                BtnGetMore.onClick.AddListener(OpenShop);
            }
            if (BtnCancel)
            {
                // The child found under the name block closes the modal.
                BtnCancel.onClick.AddListener(Hide);
            }

            ShopHeader.Show(transform);
        }

        public override void Remap()
        {
            // Serialized references are kept as they are; only unset ones are searched for by
            // child name.
            m_Title = m_Title ?? transform.Child<Text>(TITLE);
            BtnGetMore = BtnGetMore ?? transform.Child<Button>(BTN_GET_MORE);
            BtnCancel = BtnCancel ?? transform.Child<Button>(BTN_CANCEL);
        }

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();

			if(Data != null && Data.ContainsKey("title") && m_Title != null)
				m_Title.text = (string)Data["title"];
		}

        public void OpenShop()
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("tab", "ruby");
			GlobalSceneManager.ShowShop(param);

        }

        private void OnDestroy()
        {
            ShopHeader.Close();
        }
	}
}
