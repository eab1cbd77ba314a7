/*
 * One banner inside a drama group. Once data arrives it loads the thumbnail of the given type. A
 * click pushes the analytics record and opens the drama page, plus the episode page when the
 * banner is for an episode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class DramaGroupItem : GNUIComponent
    {
        [SerializeField]
        private MaskImageDownloader MaskImage;

        public DramaGroupItem()
        {
        }

        /// <summary>
        /// The three checks are independent. For an episode, the drama page opens first and the
        /// episode page second.
        /// </summary>
        public void onClick()
        {
            if( Data != null && Data.ContainsKey("UserClickBehavior") )
            {
                UserClickBehavior ucb = (UserClickBehavior)Data["UserClickBehavior"];
                AnalyticsHelper.PushData(ucb);
            }
            if (Data != null && Data.ContainsKey("DramaMasterData"))
            {
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                UIManager.OpenDramaPage(dmd.DramaId);
            }
            if (Data != null && Data.ContainsKey("EpisodeMasterData"))
            {
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                UIManager.OpenDramaPage(emd.DramaId);
                UIManager.OpenEpisodePage(emd.EpisodeId);
            }
        }

        public override void Init()
        {
            base.Init();
        }
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            // Data must be non-null and hold thumbnail_type_id, which DramaGroup always supplies.
            int thumbnailTypeId = (int)Data["thumbnail_type_id"];
			if (Data != null && Data.ContainsKey("DramaMasterData"))
			{
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
				MaskImage.LoadImage(dmd.GetUrl(thumbnailTypeId));
			}
            if (Data != null && Data.ContainsKey("EpisodeMasterData"))
            {
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                MaskImage.LoadImage(emd.GetUrl(thumbnailTypeId));
            }
        }
    }
}
