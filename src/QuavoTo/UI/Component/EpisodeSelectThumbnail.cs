/*
 * Episode thumbnail that starts play when clicked. It uses the saved chapter and slot, or chapter
 * 1 in the default slot, and asks the server to start the episode while a loading overlay is
 * shown. On success it reloads the save and starts the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
    public class EpisodeSelectThumbnail : GNUIComponent
    {
        [SerializeField]
        private MaskImageDownloader MaskImage;

        public EpisodeSelectThumbnail()
        {
        }

        public override void Init()
        {
            base.Init();

        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            // Always uses thumbnail type 6.
            int thumbnailType = 6;
            if (Data != null && Data.ContainsKey("EpisodeMasterData"))
            {
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                MaskImage.LoadImage(emd.GetUrl(thumbnailType));
            }

        }

        public void OnClick()
        {
            EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
            DramaMasterData dmd = MasterDataManager.Instance.GetDramaMasterData(emd.DramaId);
            
            
            UserSaveData saveData = GameManager.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);

            int chapterId = 1;
            int saveSlot = GameManager.DEFAULT_SAVE_SLOT;
            // With no save returned, play starts at chapter 1 in the default slot.
            if (saveData != null)
            {
                chapterId = saveData.ChapterId;
                saveSlot = saveData.SaveSlot;
            }
            GNUIBase loading = GlobalSceneManager.ShowLoading();
            // Both callbacks hide the overlay when one was shown. Only the success callback
            // reloads the save from saveSlot and hands it to StartGame.
            ApiManager.Instance.RequestEpisodeStart(emd.DramaId, emd.EpisodeId, chapterId, saveSlot, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
                saveData = GameManager.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, saveSlot);
                GameManager.Instance.StartGame(dmd, saveData);
            }, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
            });
            
        }
    }
}
