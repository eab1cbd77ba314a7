/*
 * Bottom navigation bar. Each switch handler asks UIManager to change screen, except settings,
 * which opens a modal instead. FooterAnim sets the Animator's footer_full flag when an Animator is
 * present.
 */
using UnityEngine;

namespace QuavoTo
{
	public class DefaultFooter : GNUIFooter
	{
        Animator animator = null;

        /// <summary>
        /// The backing field is passed by reference to GetComponentCache.
        /// </summary>
        Animator Animator
        {
            get { return gameObject.GetComponentCache(ref animator); }
        }

        public void FooterAnim(bool isFull)
        {
            // Does nothing when the object has no Animator.
            if (Animator)
            {
                Animator.SetBool("footer_full", isFull);
            }
        }

        public void OnSwitchTop()
        {
            SwitchContent(FOOTER_STATE.TOP);
        }
        public void OnSwitchMypage()
        {
            SwitchContent(FOOTER_STATE.MYPAGE);
        }
        public void OnSwitchShop()
        {
            SwitchContent(FOOTER_STATE.SHOP);
        }
        public void OnSwitchSetting()
        {
            UIManager.ShowModal(ModalName.MODAL_SETTING);
        }

        /// <summary>
        /// Numbering starts at 1, so MYPAGE is 2, SHOP is 3 and SETTING is 4.
        /// </summary>
        enum FOOTER_STATE {
            TOP = 1,
            MYPAGE,
            SHOP,
            SETTING
        }

        /// <summary>
        /// Any value outside the four cases falls to default and changes nothing.
        /// </summary>
        void SwitchContent(FOOTER_STATE state) {
            switch (state) {
                case FOOTER_STATE.TOP:
                    UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
                    break;
                case FOOTER_STATE.MYPAGE:
                    UIManager.ChangeScreen("Prefabs/Screens/MyPageScreen");
                    break;
                case FOOTER_STATE.SHOP:
                    UIManager.ChangeScreen("Prefabs/Screens/ShopScreen");
                    break;
                case FOOTER_STATE.SETTING:
                    UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
                    break;
                default:
                    break;
            }
        }
    }
}
