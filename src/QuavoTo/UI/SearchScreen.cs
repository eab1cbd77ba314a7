/*
 * Rebuilds the search result list from the last drama search response held by MasterDataManager.
 * Each result becomes a DramaGroupItem under m_Content, with its drama data, thumbnail type and
 * click-tracking data passed in a dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /**
     * Drama search screen ("Prefabs/Screens/SearchScreen"; its header SearchPageHeader sends the keyword)
     * Lists MasterDataManager.DramaSearchResponseData's dramas as DramaGroupItems.
     **/
    public class SearchScreen : GNUIWindow
    {
        private const string ITEM_NAME = "Items/DramaGroupItem";
        /// <summary>
        /// Group name reported in each item's UserClickBehavior.
        /// </summary>
        private const string GROUP_NAME = "SEARCH";

        [SerializeField]
        private Transform m_Content;

        public override void Init()
        {
            base.Init();
            // Builds the list as soon as the screen is set up, so the search response must already
            // be stored.
            ClearAndLoadResult();
        }

        public void ClearAndLoadResult()
        {
            // Clearing first lets a new search replace the old results instead of adding to them.
            m_Content.DestroyChildren();

            var response = SingletonMonoBehaviour<MasterDataManager>.Instance.DramaSearchResponseData;
            if (response == null || response.DramaList == null)
            {
                // With no response, the list stays empty.
                return;
            }

            int thumbnailTypeId = ResourceDataManager.RESOURCE_TYPE.THUMBNAIL_M;
            // 1-based position of the item in the results: the third drama gets order 3.
            int order = 1;
            // Items follow DramaList order.
            foreach (var drama in response.DramaList)
            {
                // a drama the master data doesn't hold yet: the product page requests it when opened
                DramaMasterData dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(drama.DramaId) ?? new DramaMasterData
                {
                    DramaId = drama.DramaId,
                    title = drama.Title,
                    description = drama.Description
                };

                var data = new Dictionary<string, object>();
                data["DramaMasterData"] = dmd;
                data["thumbnail_type_id"] = thumbnailTypeId;
                // eid is 0 because a result is a drama, not an episode.
                data["UserClickBehavior"] = new UserClickBehavior
                {
                    did = drama.DramaId,
                    eid = 0,
                    thtype = thumbnailTypeId,
                    group = GROUP_NAME,
                    order = order
                };
                GNUIManager.LoadUIBase(ITEM_NAME, m_Content, data);
                order++;
            }
        }
    }
}
