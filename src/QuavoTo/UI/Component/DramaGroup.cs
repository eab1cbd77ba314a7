/*
 * Shows a titled row of drama or episode banners. After the first frame it reads DramaGroupData
 * from Data, sets the localized group name as the title, and loads one item prefab per banner
 * under Content. Each item receives a dictionary that holds either episode or drama master data,
 * the thumbnail type, and a UserClickBehavior record that includes the banner's position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
    public class DramaGroup : GNUIComponent
    {
        [SerializeField]
        private Text m_Title = null;

        [SerializeField]
        private Transform Content = null;

        public DramaGroup()
        {
        }

        public override void Init()
        {
            base.Init();
            // The title stays blank until ExecuteAfterOneFrame has data.
            SetTitle(string.Empty);

        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            if (Data != null && Data.ContainsKey("DramaGroupData"))
            {
                DramaGroupData dgd = (DramaGroupData)Data["DramaGroupData"];

                string groupName = MasterDataManager.Instance.I18N(dgd.Name);
                SetTitle(groupName);
                // One-based position of the banner; the third banner gets order 3 in its click
                // record.
                int order = 1;
                foreach (Dictionary<string, int> banner in dgd.BannerList)
                {
                    // Each banner dictionary must hold all three keys, or the indexer throws.
                    int eid = banner["episode_id"];
                    int did = banner["drama_id"];
                    int thumbnail_type_id = banner["thumbnail_type_id"];
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    // A positive episode_id makes this an episode banner; zero or a negative value
                    // falls back to the drama id.
                    if (eid > 0)
                    {
                        EpisodeMasterData emd = MasterDataManager.Instance.GetEpisodeMasterData(eid);
                        data["EpisodeMasterData"] = emd;
                    }
                    else
                    {
                        DramaMasterData dmd = MasterDataManager.Instance.GetDramaMasterData(did);
                        data["DramaMasterData"] = dmd;
                    }
                    data["UserClickBehavior"] = new UserClickBehavior
                    {
                        did = did,
                        eid = eid,
                        thtype = thumbnail_type_id,
                        group = groupName,
                        order = order
                    };

                    data["thumbnail_type_id"] = thumbnail_type_id;

                    string itemName = "Items/DramaGroupItem";

                    // Only THUMBNAIL_M uses the vertical item; every other type gets the
                    // horizontal one.
                    if (thumbnail_type_id != ResourceDataManager.RESOURCE_TYPE.THUMBNAIL_M)
                    {
                        itemName = "Items/DramaHorizontalGroupItem";
                    }

                    // An ItemName entry in the group's Data overrides both defaults for every
                    // banner.
                    if (Data.ContainsKey("ItemName"))
                    {
                        itemName = (string)Data["ItemName"];
                    }

                    GNUIManager.LoadUIBase(itemName, Content, data);
                    order++;
                }
            }
        }

        public void SetTitle(string title)
        {
            m_Title.text = title;
        }
    }
}
