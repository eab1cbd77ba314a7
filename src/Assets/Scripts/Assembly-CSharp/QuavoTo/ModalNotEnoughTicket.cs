/*
 * Tells the user they are out of tickets, offers the shop's ticket tab and, while tickets are
 * refilling, shows a live countdown to the next refill. Init fills unassigned references by child
 * name, hides the countdown, wires the buttons and shows the shop header, which OnDestroy closes.
 * Once user status exists, Update calls Refresh every frame. Refresh shows, animates and formats
 * the countdown, or hides it when no refill is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
	public class ModalNotEnoughTicket : GNUIModal {

        #region define strings for search

        private const string HEADER = "ShopHeader";
        private const string BTN_GET_MORE = "BtnGetMore";
        private const string COOL_DOWN_OBJ = "CoolDownObj";
        private const string COOL_DOWN_TIME = "CoolDownTime";
        private const string BTN_CANCEL = "block";

        #endregion

        [SerializeField] private Button BtnGetMore;
        [SerializeField] private Text m_CoolDownTime;
        [SerializeField] private GameObject m_CoolDownObj;
        [SerializeField] private GameObject m_header;
        private Button BtnCancel;

        void Awake() {
        }
        	

        public override void Init()
        {
			base.Init();
            Remap();
            if (m_CoolDownObj)
            {
                m_CoolDownObj.SetActive(false);
            }
            if (BtnGetMore)
            {
                BtnGetMore.onClick.AddListener(OpenShop);
            }
            if (BtnCancel)
            {
                BtnCancel.onClick.AddListener(Hide);
            }
            ShopHeader.Show(transform);
        }

        public override void Remap()
        {
            BtnGetMore = BtnGetMore ?? transform.Child<Button>(BTN_GET_MORE);
            BtnCancel = BtnCancel ?? transform.Child<Button>(BTN_CANCEL);
            m_CoolDownTime = m_CoolDownTime ?? transform.Child<Text>(COOL_DOWN_TIME);
            m_CoolDownObj =  m_CoolDownObj ?? transform.Child(COOL_DOWN_OBJ).gameObject;
            m_header = m_header ?? transform.Child<Transform>(HEADER).gameObject;
        }

        public void Refresh()
        {
			if (UserDataManager.Instance.IsRefillingTicket()) {
				// True only on the frame the countdown goes from hidden to shown, so the grow-in
				// animation plays once each time it appears.
				bool opening = !m_CoolDownObj.activeSelf;
				m_CoolDownObj.SetActive(true);
				// Seconds until the next ticket, truncated to a whole number; a negative value
				// shows 00:00:00.
				int time = (int)UserDataManager.Instance.GetTimeTillRefillTicekt();
				if(time>=0)
				{
                    if (opening)
                    {
                        Action onComplete = () => { };
                        m_CoolDownObj.transform.localScale = Vector3.one;
                        iTween.ScaleFrom(m_CoolDownObj, iTween.Hash("scale",Vector3.zero, "oncomplete",onComplete));
                    }
                    TimeSpan ts = TimeSpan.FromSeconds(time);
                    // For example, 3725 seconds formats as 01:02:05.
                    m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                    // Pulses while the seconds component is a multiple of five, for example at
                    // 01:02:05 and 01:02:00.
                    if (ts.Seconds % 5 == 0)
                    {
                        // Resets the scale so the punch starts from normal size rather than from
                        // wherever an earlier tween left it.
                        m_CoolDownObj.transform.localScale = Vector3.one;
                        iTween.PunchScale(m_CoolDownObj, new Vector3(0.2f, 0.3f), 1);
                    }
					
				}else
					m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0 , 0, 0);
			} else {
				m_CoolDownObj.SetActive(false);
            }
        }
        #region update
        // Update is called once per frame
        void Update () {
			// Without user status there is nothing to count down, so Refresh is skipped.
			if (UserDataManager.Instance.UserStatus == null)
				return;
			
			Refresh();
		}
        #endregion

        public void OpenShop()
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("tab", "ticket");
			GlobalSceneManager.ShowShop(param);
        }

        private void OnDestroy()
        {
            ShopHeader.Close();
        }

    }
}
