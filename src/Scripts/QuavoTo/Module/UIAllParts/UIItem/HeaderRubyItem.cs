/*
 * Header widget showing the user's ruby balance, with a button that opens the shop on its ruby
 * tab. Init finds missing references by child name and shows 0. ExecuteAfterOneFrame shows the
 * current balance. After that, Update polls UserDataManager every frame and rewrites the text only
 * when the balance changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
    public class HeaderRubyItem : GNUIComponent
    {
        private const string NUM_TEXT = "NumText";
        private const string BTN_OPEN_SHOP = "BtnOpenShop";

        [SerializeField]
        Text m_RubyNumText;
        [SerializeField]
        Button     btnOpenShop;

        /// <summary>
        /// Last balance pushed by Update. It starts at 0, matching the 0 that Init displays, so a
        /// zero balance never needs a rewrite.
        /// </summary>
        private int m_rubyNum;

        public override void Init()
        {
            base.Init();
			btnOpenShop = btnOpenShop ?? this.transform.Child<Button>( BTN_OPEN_SHOP );
            m_RubyNumText = m_RubyNumText ?? this.transform.Child<Text>( NUM_TEXT );
            btnOpenShop = btnOpenShop ?? this.transform.Child<Button>( BTN_OPEN_SHOP );
            // Clearing the listeners first means repeated Init calls still open the shop only once
            // per click.
            btnOpenShop.onClick.RemoveAllListeners();
            btnOpenShop.onClick.AddListener(OnOpenShop);
            SetRubyNum(0);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus != null)
            {
                this.SetRubyNum(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby);
            }
        }

        public void SetRubyNum(int rubyNum)
        {
            // Guarded so a missing text reference simply skips the update.
            if (m_RubyNumText)
            {
                m_RubyNumText.text = rubyNum.NumFormat();
            }
        }

        void Update()
        {
            if(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }
            if(m_rubyNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby)
            {
                m_rubyNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby;
                this.SetRubyNum(m_rubyNum);
            }
        }

        public void OnOpenShop()
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("tab","ruby");
			GlobalSceneManager.ShowShop(param);
        }
    }
}
