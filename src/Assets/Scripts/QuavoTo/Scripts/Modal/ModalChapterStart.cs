/*
 * Shows the start dialog for an episode: its title and thumbnail, a continue button for the next
 * chapter, and a button to restart the current chapter. Init binds the buttons by child name
 * through Remap, then Load reads drama and episode master data from Data and the default-slot save
 * to choose which restart button to show and which chapter numbers to print. OnStartEpisode and
 * OnRestartEpisode read the save again and call ApiManager. On success they hide the modal, reload
 * the save and start the game. Continuing needs at least one ticket, and restarting needs one
 * unless the chapter is 1; otherwise the not-enough-ticket modal opens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalChapterStart : GNUIModal
    {
        /// <summary>
        /// Set by Load from Data and read by both button handlers. If Data lacks either key they
        /// stay null: continuing then does nothing when tickets are available, and restarting opens
        /// the not-enough-ticket modal.
        /// </summary>
        private DramaMasterData dmd;
        private EpisodeMasterData emd;
        /// <summary>
        /// These must match child object names in the prefab for Remap to find the buttons.
        /// </summary>
        private const string BTN_RESTART_CHP = "BtnRestartChapter";
        private const string BTN_RESTART_CHP_T = "BtnRestartWithTicket";
        private const string BTN_CONTINUE = "BtnContinue";
        private const string BTN_BLOCK = "block";

        [SerializeField]
        Button BtnRestartChapter;
        [SerializeField]
        Button BtnRestartWithTicket;
        [SerializeField]
        Button BtnContinue;
        /// <summary>
        /// Not serialized; only Remap fills it, and clicking it hides the modal.
        /// </summary>
        Button BtnBlock;

        [SerializeField]
        Text m_title;
        [SerializeField]
        RawImageDownloader thumbnail;

        [SerializeField]
        Text m_start_next_chapter;
        [SerializeField]
        Text m_restart_chapter;


        /// <summary>
        /// Remap runs before the listener checks, so name lookups replace any Inspector
        /// assignments. Each button gets a listener only if it is non-null.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Open();
            Remap();

            if (BtnContinue)
            {
                BtnContinue.onClick.AddListener(OnStartEpisode);
            }

            if (BtnRestartChapter)
            {
                BtnRestartChapter.onClick.AddListener(OnRestartEpisode);
            }

            // Both restart buttons share one handler, and Load shows at most one of them.
            if (BtnRestartWithTicket)
            {
                BtnRestartWithTicket.onClick.AddListener(OnRestartEpisode);
            }

            if (BtnBlock)
            {
                BtnBlock.onClick.AddListener(Hide);
            }

            Load();
        }

        public override void Remap()
        {
            BtnRestartChapter = transform.Child<Button>(BTN_RESTART_CHP);
            BtnRestartWithTicket = transform.Child<Button>(BTN_RESTART_CHP_T);
            BtnContinue = transform.Child<Button>(BTN_CONTINUE);
            BtnBlock = transform.Child<Button>(BTN_BLOCK);
        }

        /// <summary>
        /// The chapter defaults to 1 when no save exists. With a save at chapter 3, the ticket
        /// restart button is shown and the plain one hidden, the continue label is formatted with 4
        /// and the restart label with 3.
        /// </summary>
        public void Load()
        {
            if (this.Data != null && this.Data.ContainsKey("DramaMasterData") && this.Data.ContainsKey("EpisodeMasterData"))
            {
                dmd = (DramaMasterData)this.Data["DramaMasterData"];
                emd = (EpisodeMasterData)this.Data["EpisodeMasterData"];
                if (emd != null)
                {
                    var last_chapter = 1;
                    var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (saveData != null)
                    {
                        last_chapter = saveData.ChapterId;
                    }


                    // At most one restart button is active: chapter 1 shows the plain one, any
                    // chapter above 1 shows the ticket one, and a chapter of 0 or below hides
                    // both.
                    BtnRestartChapter.gameObject.SetActive(last_chapter == 1 ? true : false);
                    BtnRestartWithTicket.gameObject.SetActive(last_chapter > 1 ? true : false);

                    var next_chapter = last_chapter + 1;

                    if (m_start_next_chapter != null)
                    {
                        // The localized strings are format patterns that take the chapter number
                        // as their first argument.
                        m_start_next_chapter.SetText(string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("START_NEXT_CHAPTER"), next_chapter.ToString()));
                    }

                    if (m_restart_chapter != null)
                    {
                        m_restart_chapter.SetText(string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("RESTART_CURRENT_CHAPTER"), last_chapter.ToString()));
                    }

                    // The drama's prologue episode shows the drama's title and images; any other
                    // episode shows its own.
                    if (dmd.PrologueEpisodeId == emd.EpisodeId)
                    {
                        if (m_title) m_title.SetText(dmd.title);

                        if (thumbnail)
                        {
                            // If URL index 3 is cached it is loaded directly. Otherwise index 2 is
                            // loaded first, and index 3 is requested from the callback passed to
                            // that load.
                            string path = dmd.GetUrl(3);
                            if (DownloadManager.IsCached(path))
                            {
                                thumbnail.LoadImage(path);
                            }
                            else
                            {
                                path = dmd.GetUrl(2);
                                thumbnail.LoadImage(path, () =>
                                {
                                    path = dmd.GetUrl(3);
                                    thumbnail.LoadImage(path);
                                });
                            }
                        }

                    }
                    else
                    {
                        if (m_title) m_title.SetText(emd.title);

                        if (thumbnail)
                        {

                            // Same cached-first fallback as the prologue branch, but with the
                            // episode's URLs.
                            string path = emd.GetUrl(3);
                            if (DownloadManager.IsCached(path))
                            {
                                thumbnail.LoadImage(path);
                            }
                            else
                            {
                                path = emd.GetUrl(2);
                                thumbnail.LoadImage(path, () =>
                                {
                                    path = emd.GetUrl(3);
                                    thumbnail.LoadImage(path);
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A ticket check comes before anything else. The requested chapter is one past the saved
        /// chapter, or 2 when no save exists (default 1 plus 1), and the save's slot replaces the
        /// default slot.
        /// </summary>
        public void OnStartEpisode()
        {
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum > 0)
            {
                if (dmd != null && emd != null)
                {
                    var last_chapter = 1;
                    var saveSlot = GameManager.DEFAULT_SAVE_SLOT;
                    var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, saveSlot);
                    if (saveData != null)
                    {
                        last_chapter = saveData.ChapterId;
                        saveSlot = saveData.SaveSlot;
                    }

                    last_chapter += 1;

                    var loading = GlobalSceneManager.ShowLoading();
                    // Success hides the overlay and this modal, then starts the game only if the
                    // reloaded save exists. Failure only hides the overlay, so the dialog stays
                    // open.
                    SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryOpen(emd.DramaId, emd.EpisodeId, last_chapter, saveSlot, () =>
                    {
                        if (loading != null) loading.Hide();
                        Hide();
                        saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, saveSlot);
                        if (saveData != null)
                        {
                            SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, saveData);
                        }
                    }, () =>
                    {
                        if (loading != null) loading.Hide();
                    });
                }
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            }
        }

        /// <summary>
        /// Restarting chapter 1 needs no ticket, while any later chapter needs TicketNum above 0,
        /// and a missing save counts as chapter 1. A refused restart and missing master data both
        /// fall through to the not-enough-ticket modal at the end.
        /// </summary>
        public void OnRestartEpisode()
        {
            if (dmd != null && emd != null)
            {
                var chapterId = 1;
                var saveSlot = GameManager.DEFAULT_SAVE_SLOT;
                var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, saveSlot);
                if (saveData != null)
                {
                    chapterId = saveData.ChapterId;
                    saveSlot = saveData.SaveSlot;
                }

                if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum > 0 || chapterId == 1)
                {
                    string message = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("RESTART_CONFIRM_MESSAGE");
                    // The restart request runs only if the user confirms; no cancel callback is
                    // passed.
                    System.Action action = () =>
                    {
                        var loading = GlobalSceneManager.ShowLoading();
                        SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryRestart(dmd.DramaId, emd.EpisodeId, chapterId, saveSlot, () =>
                        {
                            if (loading != null) loading.Hide();
                            Hide();
                            saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, saveSlot);
                            if (saveData != null)
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, saveData);
                            }
                        }, () =>
                        {
                            if (loading != null) loading.Hide();
                        });
                    };

                    // During play, the confirmation uses GameUIManager's popup; outside play it
                    // uses UIManager's message modal, with the same message and action.
                    if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
                    {
                        SingletonMonoBehaviour<GameUIManager>.Instance.OpenPopupMessage
                        (
                            message,
                            action,
                            null
                        );
                    }
                    else
                    {
                        UIManager.ShowMessageModal
                        (
                            message,
                            action,
                            null
                        );
                    }
                    // Returning here keeps the not-enough-ticket modal below from opening as well
                    // once a confirmation is shown.
                    return;
                }
            }
            GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
        }

        /// <summary>
        /// Ends the running game through GameManager. Init does not bind it to any button.
        /// </summary>
        public void OnBackToHome()
        {
            SingletonMonoBehaviour<GameManager>.Instance.EndGame();
        }

        /// <summary>
        /// Closes the shop header whenever this modal's object is destroyed, whichever path closed
        /// it.
        /// </summary>
        void OnDestroy()
        {
            ShopHeader.Close();
        }
    }
}
