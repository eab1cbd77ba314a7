/*
 * Shows a drama's detail page as a scrolling list: a header item, then one item per non-prologue
 * episode with separator lines between them. Every item is parented under m_Content and tracked in
 * m_ObjList, so each reload can destroy them first. The drama id comes from the window's Data
 * under "drama_id". Its master data is read from MasterDataManager, or fetched from ApiManager
 * first when absent, and a failed fetch sends the user back. Init only clears the list,
 * ExecuteAfterOneFrame builds it, and Resume rebuilds it. A net rightward drag of more than 200
 * also goes back.
 */
using QuavoTo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuavoTo
{
    public class ProductPageWindow : GNUIWindow, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        [SerializeField]
        private Transform m_Content;

        /// <summary>
        /// Every object spawned by LoadObj, so ClearObjects destroys exactly these; without it a
        /// reload would stack duplicate items under m_Content.
        /// </summary>
        List<GameObject> m_ObjList = new List<GameObject>();
        /// <summary>
        /// Net horizontal drag in screen units since OnBeginDrag; leftward movement subtracts from
        /// it.
        /// </summary>
        float swipeDistance = 0f;

        public override void Resume()
        {
            base.Resume();
            // Clears before loading, so that returning to this window or closing the settings
            // modal rebuilds the list instead of appending to it.
            ClearObjects();
            LoadObjects();
        }

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            LoadObjects();
        }

        private void LoadObjects()
        {
            // Does nothing without a "drama_id" entry; the stored value must be a boxed int, since
            // an unboxing cast does not convert other numeric types.
            if (Data != null && Data.ContainsKey("drama_id"))
            {
                int drama_id = (int)Data["drama_id"];

                RequestProductDetail(drama_id);
            }
        }

        private void RequestProductDetail(int drama_id)
        {
            var dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(drama_id);
            // When no master data is present, requests the product page, then reads the master
            // data again in the success callback and passes it to LoadObj; on failure the window
            // is left.
            if (dmd == null)
            {
                SingletonMonoBehaviour<ApiManager>.Instance.RequestProductPage(drama_id, () =>
                {
                    dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(drama_id);
                    LoadObj(dmd);
                },
                () =>
                {
                    QuavoTo.UIManager.OnBackWindow();
                });
            }
            else
            {
                LoadObj(dmd);
            }
        }

        public void ClearObjects()
        {
            foreach (var go in m_ObjList)
            {
                Destroy(go);
            }
            m_ObjList.Clear();
        }

        public void OnEpisode()
        {
            QuavoTo.UIManager.ChangeWindow(WindowName.EPISODE_PAGE);
        }

        public void OnSetting()
        {
            if (Data != null && Data.ContainsKey("drama_id"))
            {
                int drama_id = (int)Data["drama_id"];
                var dramaMasterData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(drama_id);
                if (dramaMasterData != null)
                {
                    var mdlData = new Dictionary<string, object>{
                        {"DramaMasterData", dramaMasterData},
                    };
                    // Resume runs when the settings modal closes, so the list is cleared and built
                    // again from the current master data.
                    QuavoTo.UIManager.ShowModal(ModalName.MODAL_PRODUCT_SETTING, mdlData, (_) =>
                    {
                        Resume();
                    });
                }
            }
        }

        private void LoadObj(DramaMasterData dmd)
        {
            // prologue
            var dataDict = new Dictionary<string, object>{
                {"DramaMasterData", dmd},
            };
            // The header item is always added first, even when the drama has only its free sample.
            var objPanel = GNUIManager.LoadUIBase("Items/ProductDetailItem", m_Content, dataDict);
            m_ObjList.Add(objPanel.gameObject);

            // 無料サンプルのみの場合は終了。
            if (dmd.EpisodeList.Count == 1)
            {
                return;
            }

            // 完全版
            int cnt = 0;
            // Builds the full-version rows, skipping prologue episodes; cnt counts rows already
            // added, so a separator goes only between rows. Example: episodes [prologue, 1, 2, 3]
            // give row 1, line, row 2, line, row 3.
            for (int i = 0; i < dmd.EpisodeList.Count; i++)
            {
                var ems = dmd.EpisodeList[i];
                if (ems.EpisodeTypeId == (int)EpisodeType.Prologue)
                {
                    continue;
                }

                if (cnt > 0)
                {
                    // 区切り線
                    var go = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
                    m_ObjList.Add(go);
                }

                // 各話
                dataDict = new Dictionary<string, object>{
                {"DramaMasterData", dmd},
                {"EpisodeMasterData", ems},
            };
                objPanel = GNUIManager.LoadUIBase("Items/EpisodeItem", m_Content, dataDict);
                m_ObjList.Add(objPanel.gameObject);

                cnt++;
            }
        }

        // IPointerClickHandler interface
        public void OnPointerClick(PointerEventData eventData)
        {

        }

        // IBeginDragHandler interface
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Resets the accumulated distance so each drag is judged on its own.
            swipeDistance = 0f;

            DebugLogger.Log("BeginDrag:" + eventData.position);
        }

        //  IDragHandler interface
        public void OnDrag(PointerEventData eventData)
        {
            swipeDistance += eventData.delta.x;

            DebugLogger.Log("Drag:" + eventData.delta);
        }
        // IEndDragHandler interface
        public void OnEndDrag(PointerEventData eventData)
        {
            DebugLogger.Log("EndDrag:" + eventData.position);

            // Only a net rightward drag beyond 200 goes back; for example +150 then -50 nets 100
            // and does nothing, as does any leftward drag.
            if (swipeDistance > 200f)
            {
                QuavoTo.UIManager.OnBackWindow();
            }
        }
    }
}
