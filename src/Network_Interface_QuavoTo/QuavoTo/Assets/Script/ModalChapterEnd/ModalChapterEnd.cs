/*
 * Drives the modal shown at the end of a chapter. Init resolves its four buttons, reads the drama,
 * episode, chapter and slot from GameManager's LoadedSaveData, and sets which restart button is
 * visible and whether restarting is enabled. Restarting re-runs the current chapter after an
 * in-game confirmation, and continuing opens the next chapter. Both send a request through
 * ApiManager, reload the save and start the game on success. Destroying the modal also closes the
 * shop header.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalChapterEnd : GNUIModal
    {
        /// <summary>
        /// Child names used by Remap to find the buttons by name.
        /// </summary>
        private const string BTN_END_GAME = "BtnEndGame";
        private const string BTN_RESTART_CHP = "BtnRestartChapter";
        private const string BTN_RESTART_CHP_T = "BtnRestartWithTicket";
        private const string BTN_CONTINUE_ON = "BtnContinue";

        [SerializeField]
        Button BtnEndGame;

        [SerializeField]
        Button BtnRestartChapter;

        [SerializeField]
        Button BtnRestartWithTicket;

        [SerializeField]
        Button BtnContinueOn;

        public override void Init()
        {
            base.Init();
            Remap();

            int dramaId = GameManager.Instance.LoadedSaveData.DramaId;
            int episodeId = GameManager.Instance.LoadedSaveData.EpisodeId;
            int chapterId = GameManager.Instance.LoadedSaveData.ChapterId;
            int saveSlot = GameManager.Instance.LoadedSaveData.SaveSlot;
            // Both restart buttons are enabled only when backup data exists for this drama,
            // episode, chapter and slot.
            bool existsBackup = GameManager.Instance.ExistsBackupData(dramaId, episodeId, chapterId, saveSlot);


            if (BtnEndGame)
            {
                BtnEndGame.onClick.AddListener(GameManager.Instance.EndGame);
            }
            if (BtnRestartChapter)
            {
                BtnRestartChapter.interactable = existsBackup;
                BtnRestartChapter.onClick.AddListener(RestartChaptr);
                // The plain restart button is shown at chapter 1 and the ticket button at chapter
                // 2 and above. Both call RestartChaptr, which makes the ticket check itself.
                BtnRestartChapter.gameObject.SetActive(chapterId == 1 ? true : false);
            }
            if (BtnRestartWithTicket)
            {
                BtnRestartWithTicket.interactable = existsBackup;
                BtnRestartWithTicket.onClick.AddListener(RestartChaptr);
                BtnRestartWithTicket.gameObject.SetActive(chapterId > 1 ? true : false);
            }
            if (BtnContinueOn)
            {
                BtnContinueOn.onClick.AddListener(OnContinue);
            }
        }

        public override void Remap()
        {
            // A serialized reference wins, and the named child is looked up only when the field is
            // null. The ticket restart button is looked up by name every time.
            BtnEndGame = BtnEndGame ?? transform.Child<Button>(ModalChapterEnd.BTN_END_GAME);
            BtnRestartChapter = BtnRestartChapter ?? transform.Child<Button>(ModalChapterEnd.BTN_RESTART_CHP);
            BtnRestartWithTicket = transform.Child<Button>(ModalChapterEnd.BTN_RESTART_CHP_T);
            BtnContinueOn = BtnContinueOn ?? transform.Child<Button>(ModalChapterEnd.BTN_CONTINUE_ON);
        }

        /// <summary>
        /// Ids are copied from LoadedSaveData before the popup opens, so the request uses the
        /// chapter current when the button was pressed. Chapter 1 restarts without a ticket; later
        /// chapters need at least one.
        /// </summary>
        public void RestartChaptr()
        {
            int dramaId = GameManager.Instance.LoadedSaveData.DramaId;
            int episodeId = GameManager.Instance.LoadedSaveData.EpisodeId;
            int saveSlot = GameManager.Instance.LoadedSaveData.SaveSlot;
            int chapterId = GameManager.Instance.LoadedSaveData.ChapterId;
            // チケットの手持ち数があるとき・またはチャプターが1の場合
            if (UserDataManager.Instance.UserStatus.TicketNum > 0 || chapterId == 1)
            {
                // Confirmation goes through GameUIManager's in-game popup. Its cancel action is
                // empty, which leaves this modal open.
                GameUIManager.Instance.OpenPopupMessage(
                    MasterDataManager.Instance.I18N("RESTART_CONFIRM_MESSAGE"),
                    () =>
                    {
                        GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                        // On success the overlay and the modal are hidden, the save is reloaded,
                        // and the game restarts with the drama data already loaded in GameManager.
                        // On failure only the overlay is hidden.
                        ApiManager.Instance.RequestUserStoryRestart(dramaId, episodeId, chapterId, saveSlot, () =>
                        {
                            if (loading != null) loading.Hide();

                            Hide();

                            UserSaveData saveData = GameManager.Instance.LoadSaveData(dramaId, episodeId, saveSlot);
                            if (saveData != null)
                                GameManager.Instance.StartGame(GameManager.Instance.LoadedDramaData, saveData);

                        }, () =>
                        {
                            if (loading != null) loading.Hide();
                        });
                    },
                    () =>
                    {
                    });
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET, null, null, true);
            }
        }

        /// <summary>
        /// Needs at least one ticket but, unlike the read-ahead start, checks no Ruby. It also
        /// needs both master data entries in Data and does nothing without them.
        /// </summary>
        public void OnContinue()
        {
            // チケットの手持ち数があるか
            if (UserDataManager.Instance.UserStatus.TicketNum > 0)
            {
                if (Data != null && Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
                {
                    DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                    EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];

                    // Nếu tồn tại dmd và emd
                    if (dmd != null && emd != null)
                    {
                        // get chapter current has play
                        int chapterId = 1; // default start at chapter 1
                        int saveSlot = GameManager.DEFAULT_SAVE_SLOT;
                        UserSaveData saveData = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, saveSlot);
                        if (saveData != null)
                        {
                            chapterId = saveData.ChapterId;
                            saveSlot = saveData.SaveSlot;
                        }

                        // Get next chapter to request open
                        chapterId += 1;

                        GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                        // Opens chapter current+1 in the save's slot, so a save at chapter 2
                        // requests chapter 3. With no save it requests chapter 2 in the default
                        // slot.
                        ApiManager.Instance.RequestUserStoryOpen(emd.DramaId, emd.EpisodeId, chapterId, saveSlot, () =>
                        {
                            if (loading != null) loading.Hide();
                            Hide();

                            // Resume game
                            saveData = GameManager.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, saveSlot);
                            if (saveData != null)
                                GameManager.Instance.StartGame(dmd, saveData);
                        }, () =>
                        {
                            if (loading != null) loading.Hide();
                        });
                    }
                }
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET, null, null, true);
            }
        }

        public static void Show()
        {
            GlobalSceneManager.ShowModal<ModalChapterEnd>(ModalName.MODAL_CHAPTER_END);
        }

        /// <summary>
        /// Ties closing the shop header to this modal being destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ShopHeader.Close();
        }
    }
}
