/*
 * Lists the recommended dramas from MasterDataManager as tutorial thumbnails under
 * m_ThumbnailContent. While it exists, the window also acts as GlobalSceneManager's modal host and
 * places confirm and loading modals under m_modalObj. Start initialises the window, registers it
 * as the modal interface and starts the base coroutine. Init and Resume both rebuild the thumbnail
 * list from scratch.
 */
using System;
using System.Collections.Generic;

using QuavoTo;

using UnityEngine;
using UnityEngine.UI;

using UnityEvent = UnityEngine.Events.UnityEvent;

namespace QuavoTo
{
    public class TutorialRecommendPageWindow : GNUIWindow, GlobalSceneManager.IModalInterface
    {
        [SerializeField]
        private Transform m_ThumbnailContent;

        [SerializeField]
        private Transform m_modalObj;

        /// <summary>
        /// The confirm modal is created on first use, then reused with fresh data on each later
        /// call.
        /// </summary>
        private GNUIBase m_modal;

        public void Start()
        {
            Init();
            GlobalSceneManager.RegisterModalInterface(this);
            GNUIManager.InitBaseCourutine(this);
        }

        public override void Resume()
        {
            base.Resume();

            LoadItems();
        }

        public override void Init()
        {
            base.Init();

            LoadItems();
        }

        private void LoadItems()
        {
            // Destroys the existing thumbnails first, so repeated Init or Resume calls do not
            // duplicate them.
            foreach (Transform child in m_ThumbnailContent)
            {
                Destroy(child.gameObject);
            }
            // A 1-based position written into each click log as order; the first recommendation
            // gets order 1, the second 2.
            int i = 1;
            foreach (var m in SingletonMonoBehaviour<MasterDataManager>.Instance.RecommendDramaList)
            {
                var data = new Dictionary<string, object>();

                // Each thumbnail receives the drama's master data, the recommendation title and a
                // click-tracking record tagged as a tutorial recommendation.
                data["DramaMasterData"] = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(m.DramaId);
                data["title"] = m.Title;
                data["UserClickBehavior"] = new UserClickBehavior
                {
                    did = m.DramaId,
                    eid = 0,
                    thtype = (int)UserTrackingLog.ThumbnailType.RECOMMEND,
                    group = "TUTORIAL_RECOMMEND",  // リコメンド用にログ識別情報付す
                    order = i,  // リコメンド用にオーダ指定
                };

                var obj = GNUIManager.LoadUIBase("Items/TutorialThumbnail", m_ThumbnailContent, data);
                i++;
            }
        }

        /// <summary>
        /// 確認モーダルを表示。
        /// </summary>
        public void ShowConfirmModal(string message, Action cbOk, bool hideOtherModals = true)
        {
            var data = new Dictionary<string, object>
            {
                { "cbOk", cbOk }, { "message", message }
            };

            if (m_modal == null)
            {
                m_modal = GNUIManager.LoadUIBase(ModalName.MODAL_CONFIRM, m_modalObj, null, false);
            }

            GNUIManager.InitialiseUI(m_modal, data);
        }

        public void ShowShop(IDictionary<string, object> param)
        {
        }

        public GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            var data = new Dictionary<string, object>();

            // Unlike the confirm modal, a new loading modal is created on every call and handed
            // back to the caller.
            var obj = GNUIManager.LoadUIBase(ModalName.MODAL_LOADING, m_modalObj, null, false);
            GNUIManager.InitialiseUI(obj, data);
            return obj;
        }
    }
}
