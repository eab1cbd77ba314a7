/*
 * Shows an episode card with a live countdown to UserStoryStatus.nextTimestamp, a schedule label
 * chosen by episode type, the title and thumbnail, and a restart option for the current chapter.
 * Init fills the labels once from Data and the default-slot save. Update calls Refresh every frame
 * to redraw the countdown. OnRestartEpisode reads Data and the save again and, after confirmation,
 * asks ApiManager to restart the chapter, starting the game on success.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalComingSoon : GNUIModal
    {
        /// <summary>
        /// Rewritten every frame by Refresh.
        /// </summary>
        [SerializeField]
        Text m_CoolDownTime;

        [SerializeField]
        Text m_title;
        [SerializeField]
        Text m_schedule;
        [SerializeField]
        RawImageDownloader thumbnail;

        [SerializeField]
        Text m_restart_chapter;

        public override void Init()
        {
            base.Init();
            Open();

            // This modal keeps no master data fields, so Init and OnRestartEpisode each cast them
            // from Data.
            if (this.Data != null && this.Data.ContainsKey("DramaMasterData") && this.Data.ContainsKey("EpisodeMasterData"))
            {
                var dmd = (DramaMasterData)this.Data["DramaMasterData"];
                var emd = (EpisodeMasterData)this.Data["EpisodeMasterData"];
                if (emd != null)
                {

                    // Defaults to chapter 1 without a save. The label shows the saved chapter
                    // itself, not the next one.
                    var last_chapter = 1;
                    var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (saveData != null)
                    {
                        last_chapter = saveData.ChapterId;
                    }

                    m_restart_chapter.SetText(string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("RESTART_CURRENT_CHAPTER"), last_chapter.ToString()));

                    // Episode type 6 shows the DAILY_TEXT string, type 4 shows WEEKLY_TEXT, and
                    // any other type leaves the schedule empty.
                    if (emd.EpisodeTypeId == 6)
                    {
                        m_schedule.SetText(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DAILY_TEXT"));
                    }
                    else if (emd.EpisodeTypeId == 4)
                    {
                        m_schedule.SetText(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("WEEKLY_TEXT"));
                    }
                    else
                    {
                        m_schedule.SetText(string.Empty);
                    }


                    // Prologue episodes show the drama's title and images, others their own. Both
                    // load URL index 3 if cached, and otherwise load index 2 and then request
                    // index 3 from its callback.
                    if (dmd.PrologueEpisodeId == emd.EpisodeId)
                    {
                        m_title.SetText(dmd.title);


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
                    else
                    {
                        m_title.SetText(emd.title);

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

        /// <summary>
        /// Chapter 1 restarts without a ticket, and later chapters need TicketNum above 0. A
        /// refusal opens the not-enough-ticket modal, while missing Data does nothing at all.
        /// </summary>
        public void OnRestartEpisode()
        {
            if (this.Data != null && this.Data.ContainsKey("DramaMasterData") && this.Data.ContainsKey("EpisodeMasterData"))
            {
                var dmd = (DramaMasterData)this.Data["DramaMasterData"];
                var emd = (EpisodeMasterData)this.Data["EpisodeMasterData"];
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
                        // The confirmation always goes through GlobalSceneManager, whatever the
                        // game state. On success this modal hides before the game starts; on
                        // failure only the loading overlay is hidden.
                        GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("RESTART_CONFIRM_MESSAGE"), () =>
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
                        });
                    }
                    else
                    {
                        GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
                    }


                }
            }
        }

        /// <summary>
        /// Runs every frame, so the countdown text is formatted again each frame.
        /// </summary>
        void Update()
        {
            Refresh();
        }

        /// <summary>
        /// Remaining seconds are nextTimestamp minus the current epoch seconds, truncated to whole
        /// seconds and clamped at 0. For 93784 seconds the TimeSpan is 1 day, 2 h, 3 min, 4 s and
        /// the text is 01:02:03:04. Under a day the day field is dropped, so 3661 gives 01:01:01.
        /// </summary>
        public void Refresh()
        {
            double sec = TimeUtil.SecondsSinceEpoch;
            int remainTimeSec = (int)(SingletonMonoBehaviour<UserDataManager>.Instance.UserStoryStatus.nextTimestamp - (long)sec);
            remainTimeSec = (remainTimeSec > 0) ? remainTimeSec : 0;

            if (remainTimeSec > 0)
            {
                TimeSpan ts = TimeSpan.FromSeconds(remainTimeSec);
                if (ts.Days > 0)
                {
                    m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
                else
                {
                    m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                }

            }
            else
            {
                // A timestamp that has been reached or passed shows 00:00:00.
                m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
            }

        }
    }
}
