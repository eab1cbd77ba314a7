/*
 * List entry for one episode. It shows the title, description and type 2 thumbnail once Data
 * arrives, and opens that episode's page on click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class EpisodeItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;
        [SerializeField]
        private Text m_Description;

        [SerializeField]
        private RawImageDownloader ThumbnailImage;

        public EpisodeItem()
        {
        }

        public void OnClick()
        {
            // Requires EpisodeMasterData in Data.
            EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
            UIManager.OpenEpisodePage(emd.EpisodeId);
        }

        public override void Init()
        {
            base.Init();
            m_Title.SetText(string.Empty);
            m_Description.SetText(string.Empty);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            // Both entries must be present to fill the view, though only the episode data is used.
            if (Data != null && Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
            {
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                SetEpisodeMasterData(emd);
            }
        }

        public void SetEpisodeMasterData(EpisodeMasterData emd)
        {
            m_Title.SetText(emd.title);
            m_Description.SetText(emd.description);
            ThumbnailImage.LoadImage(emd.GetUrl(2));
        }

    }
}
