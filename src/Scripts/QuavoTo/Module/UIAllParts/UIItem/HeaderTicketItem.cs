/*
 * Header widget for the ticket count and a refill countdown. Init resolves references, shows 0 and
 * hides the countdown. Update polls UserDataManager every frame, rewrites the count only when it
 * changes, and calls Refresh. Refresh shows the countdown while tickets are refilling and animates
 * it away otherwise. The isOpen flag is shared by OpenOrSetCounter and CloseCounter and decides
 * whether an entrance or exit animation plays.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
    public class HeaderTicketItem : GNUIComponent
    {
        private const string NUM_TEXT = "NumText";
        private const string BTN_OPEN_SHOP = "BtnOpenShop";
        private const string COUNT_DOWN = "CountDown";
        private const string COUNT_DOWN_TEXT = "CountDownText";

        [SerializeField]
        Text m_TicketNumText;
        [SerializeField]
        Button     btnOpenShop;
        [SerializeField]
        Text m_CoolDownTime;
        [SerializeField]
        GameObject m_CoolDownObj;

        private int m_ticketNum;

        public override void Init()
        {
            base.Init();
			m_TicketNumText = m_TicketNumText ?? this.transform.Child<Text>( NUM_TEXT );
			m_CoolDownObj = m_CoolDownObj ?? this.transform.Child( COUNT_DOWN ).gameObject;
            m_CoolDownTime = m_CoolDownTime ?? this.transform.Child<Text>( COUNT_DOWN_TEXT );
            btnOpenShop = btnOpenShop ?? this.transform.Child<Button>( BTN_OPEN_SHOP );
            // Listeners are cleared first so repeated Init calls leave a single shop handler.
            btnOpenShop.onClick.RemoveAllListeners();
            btnOpenShop.onClick.AddListener(OnOpenShop);
            SetTicketNum(0);
            m_CoolDownObj.SetActive(false);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus != null)
            {
                this.SetTicketNum(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum);
            }
        }

        public void SetTicketNum(int ticketNum)
        {
            if (m_TicketNumText)
            {
                m_TicketNumText.text = ticketNum.NumFormat();
            }
        }

		public void Refresh()
		{
			if (SingletonMonoBehaviour<UserDataManager>.Instance.IsRefillingTicket ())
			{
				OpenOrSetCounter ((int)SingletonMonoBehaviour<UserDataManager>.Instance.GetTimeTillRefillTicekt ());
			}
			else
			{
				CloseCounter ();
			}
		}

		//refillTimeが-1以外の正の整数値かチェック
		private bool isOpen = false;
		/// <summary>
		/// A non-negative refillTime is shown as hours, minutes and seconds: 3725 gives "01:02:05".
		/// TimeSpan.Hours drops whole days, so 90000 shows "01:00:00". A negative value shows
		/// "00:00:00" and does not set isOpen.
		/// </summary>
		public void OpenOrSetCounter(int refillTime)
		{
            m_CoolDownObj.SetActive (true);
			if(refillTime >= 0)
			{
				// The scale-from-zero entrance plays only on the first call after a close. Scale
				// is reset to one first so the tween ends at full size.
				if(!isOpen)
				{
					isOpen = true;
					System.Action handle = () =>
					{
					};
					m_CoolDownObj.transform.localScale = Vector3.one;
                    iTween.ScaleFrom(m_CoolDownObj, iTween.Hash("scale", Vector3.zero, "oncomplete", handle ));
				}
				System.TimeSpan ts = System.TimeSpan.FromSeconds(refillTime);
				m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
				// While the seconds part is a multiple of 5, as in 00:10:05, the counter gets a
				// punch animation; its scale is reset to one before each punch.
				if (ts.Seconds % 5 == 0) 
				{
					m_CoolDownObj.transform.localScale = Vector3.one;
					iTween.PunchScale(m_CoolDownObj, new Vector3(0.2f, 0.3f), 1f);
				}
			}
			else
			{
				m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
			}
		}

		public void CloseCounter()
		{
			// When the counter is open, the shrink tween runs and its completion handler
			// deactivates the object and restores its scale for the next open. When it is not
			// open, the object is hidden at once.
			if(isOpen)
			{
                isOpen = false;
				System.Action handle = () =>
				{
                    m_CoolDownObj.SetActive(false);
					m_CoolDownObj.transform.localScale = Vector3.one;
				};
				iTween.ScaleTo(m_CoolDownObj, iTween.Hash("scale", Vector3.zero, "oncomplete", handle ));
			}
            else
            {
                m_CoolDownObj.SetActive(false);
            }
		}

        // Updateはフレームごと、整数にキャストする関係で毎フレーム変更される可能性がある
        void Update()
        {
            if(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }
            if(m_ticketNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum)
            {
                m_ticketNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum;
                this.SetTicketNum(m_ticketNum);
            }
            Refresh();
        }

        public void OnOpenShop()
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("tab","ticket");
			GlobalSceneManager.ShowShop(param);
        }
    }
}
