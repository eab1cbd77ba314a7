/*
 * Shows one EpisodeSelectThumbnail per main-story episode of the current drama, each receiving its
 * EpisodeMasterData under the "EpisodeMasterData" option.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameStyle;

namespace QuavoTo
{
	public class ModalEpisodeSelect : GNUIModal
	{
	    [SerializeField] Transform m_ThumbnailContent;

	    public override void Init()
	    {
	        base.Init();
	        LoadItems();
	    }

	    void LoadItems()
	    {
	        var now = GameManager.Instance.CurrentDramaId;
	        var dmd = MasterDataManager.Instance.GetDramaMasterData(now);
	        foreach(var item in dmd.EpisodeList)
	        {
	            // Only episodes whose type is MAIN_STORY get a thumbnail, and the rest of the list
	            // is skipped.
	            if(item.EpisodeTypeId == (int)GameStyleMasterDefine.EPISODE_TYPE.MAIN_STORY)
	            {
	                IDictionary<string, object> options = new Dictionary<string, object>();
	                options["EpisodeMasterData"] = item;
	                GNUIManager.LoadUIBase(
	                        "Items/EpisodeSelectThumbnail",
	                            m_ThumbnailContent,
	                            options);
	            }
	        }
	    }
	}
}
