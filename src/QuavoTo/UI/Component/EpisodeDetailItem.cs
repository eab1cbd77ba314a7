/*
 * Fills an episode detail view from EpisodeMasterData: title, description, thumbnail, a start or
 * resume label, and a chapter progress line. If the type 3 thumbnail is cached it loads directly.
 * Otherwise the type 2 image loads first and type 3 is requested once that finishes.
 * UpdateUserStatus also reads DramaMasterData from Data and checks GameManager's save data. When a
 * game of this same episode is loaded, it may start the episode again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
    public class EpisodeDetailItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;
        [SerializeField]
        private Text m_Description;
        [SerializeField]
        private Text m_Progress;
        [SerializeField]
        private RawImageDownloader ThumbnailImage;
        [SerializeField]
        private Button StartButton;
        [SerializeField]
        private Text RubiesCounter;

        public EpisodeDetailItem()
        {
        }

        public override void Init()
        {
            base.Init();
            m_Title.SetText(string.Empty);
            m_Description.SetText(string.Empty);
            // Hides the parent of the rubies counter; nothing in this class shows it again.
            RubiesCounter.transform.parent.gameObject.SetActive(false);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            if (Data != null && Data.ContainsKey("EpisodeMasterData"))
            {
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                SetEpisodeMasterData(emd);
            }
        }

        public void SetEpisodeMasterData(EpisodeMasterData emd)
        {
            m_Title.SetText(emd.title);
            m_Description.SetText(emd.description);
            // Without a cached type 3 image, the type 2 image is shown first and its completion
            // callback loads type 3.
            string url = emd.GetUrl(3);
            if (DownloadManager.IsCached(url))
            {
                ThumbnailImage.LoadImage(url);
            }
            else
            {
                url = emd.GetUrl(2);
                ThumbnailImage.LoadImage(url, () =>
                {
                    url = emd.GetUrl(3);
                    ThumbnailImage.LoadImage(url);
                });
            }

            UpdateUserStatus();
        }


        /// <summary>
        /// Needs both EpisodeMasterData and DramaMasterData in Data. Progress defaults to chapter
        /// 1. A save in the default slot switches the label to resume and uses the saved chapter;
        /// otherwise the label reads start.
        /// </summary>
        public void UpdateUserStatus()
        {
            EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
            DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];

            int chapter_num = 1;

            if (GameManager.Instance.ExistsSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT))
            {
                // When the loaded game is this same episode, the in-game flag is cleared. If its
                // chapter differs from emd.ChapterNum, the episode is requested to start again.
                if (GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData.EpisodeId == emd.EpisodeId)
                {
                    GameManager.Instance.SetOutGameFlg();
                    if (GameManager.Instance.LoadedSaveData.ChapterId != emd.ChapterNum)
                    {
                        StartEpisode();
                    }
                }
                UserSaveData saveData = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);

                string resumeText = MasterDataManager.Instance.I18N("BUTTON_RESUME");
                StartButton.GetComponentInChildren<Text>().text = resumeText;

                // A null save keeps chapter 1 even though the resume label is set.
                if (saveData != null)
                {
                    chapter_num = saveData.ChapterId;
                }
            }
            else
            {
                string startText = MasterDataManager.Instance.I18N("BUTTON_START");
                StartButton.GetComponentInChildren<Text>().text = startText;
            }

            string formatProgress = MasterDataManager.Instance.I18N("EPISODE_PROGRESS");
            // EPISODE_PROGRESS takes the current chapter, then ChapterNum; for example chapter 2
            // and ChapterNum 5.
            m_Progress.text = string.Format(formatProgress, chapter_num, emd.ChapterNum);
        }

        public void StartEpisode()
        {
            EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
            GameManager.Instance.RequestGameStart(emd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);

        }

        public void OnBtnStartEpisode()
        {
            StartEpisode();
        }
    }
}
