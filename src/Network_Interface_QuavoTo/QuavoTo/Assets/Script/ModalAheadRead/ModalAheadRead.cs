/*
 * Drives the read-ahead modal that lets a player open the next chapter of an episode early. Init
 * reads the drama and episode records from Data, the player's save in the default slot and the
 * story status, then fills in the titles, schedule, ruby cost, chapter numbers and thumbnail.
 * Update calls Refresh every frame to redraw the countdown to the story status's next timestamp.
 * OnStartEpisode opens chapter current+1 after ruby and ticket checks, and OnRestartEpisode
 * restarts the current chapter after a confirmation. Both reload the save and start the game once
 * their server request succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalAheadRead : GNUIModal
    {
        /// <summary>
        /// Countdown label rewritten on every frame by Refresh.
        /// </summary>
        [SerializeField]
        private Text m_CoolDownTime = null;

        [SerializeField]
        Text m_title = null;

        [SerializeField]
        Text m_schedule = null;
        
        [SerializeField]
        Text m_read_ahead_title = null;

        [SerializeField]
        Text m_read_ahead_description = null;

        [SerializeField]
        Text m_ruby = null;

        [SerializeField]
        RawImageDownloader thumbnail = null;

        [SerializeField]
        Text m_restart_chapter = null;

        public override void Init()
        {
            base.Init();
            Open();
            // All setup below needs both keys. If either is missing, the labels keep their prefab
            // text.
            if (Data != null && Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
            {
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                if (emd != null)
                {
                    // get chapter current has play
                    int chapterId = 1; // default start at chapter 1
                    // The chapter shown is the one in the default-slot save, or 1 when no save
                    // exists. The read-ahead chapter is one past it, so a save at chapter 3 offers
                    // chapter 4.
                    UserSaveData saveData = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (saveData != null)
                    {
                        chapterId = saveData.ChapterId;
                    }

                    m_restart_chapter.SetText(string.Format(MasterDataManager.Instance.I18N("RESTART_CURRENT_CHAPTER"), chapterId.ToString()));

                    // Type 6 shows the DAILY_TEXT string and type 4 the WEEKLY_TEXT string; any
                    // other type clears the schedule label.
                    if (emd.EpisodeTypeId == 6)
                    {
                        m_schedule.SetText(MasterDataManager.Instance.I18N("DAILY_TEXT"));
                    }
                    else if (emd.EpisodeTypeId == 4)
                    {
                        m_schedule.SetText(MasterDataManager.Instance.I18N("WEEKLY_TEXT"));
                    }
                    else
                    {
                        m_schedule.SetText(string.Empty);
                    }

                    // Get next chapter
                    int nextChapterId = chapterId + 1;

                    //Ruby
                    UserDataManager.StoryStatus storyStatus = UserDataManager.Instance.UserStoryStatus;
                    // Shows the ruby cost from the story status, the same value OnStartEpisode
                    // compares with the player's Ruby.
                    m_ruby.SetText(storyStatus.ruby.ToString());

                    //チャプター数
                    m_read_ahead_title.SetText(string.Format(MasterDataManager.Instance.I18N("READ_AHEAD_TITLE"), nextChapterId));

                    //説明文言
                    m_read_ahead_description.SetText(string.Format(MasterDataManager.Instance.I18N("READ_AHEAD_DESCRIPTION"), nextChapterId));

                    //タイトル
                    if (dmd.PrologueEpisodeId == emd.EpisodeId)
                    {
                        // For the prologue episode, the drama's own title and images are used
                        // instead of the episode's.
                        m_title.SetText(dmd.title);
                        // サムネ
                        string url = dmd.GetUrl(3);
                        // If the variant-3 image is already cached, it is loaded at once.
                        // Otherwise the variant-2 image is loaded first and the variant-3 one is
                        // requested only in its completion callback. The episode branch below
                        // follows the same order.
                        if (DownloadManager.IsCached(url))
                        {
                            thumbnail.LoadImage(url, null);
                        }
                        else
                        {
                            url = dmd.GetUrl(2);
                            thumbnail.LoadImage(url, () =>
                            {
                                url = dmd.GetUrl(3);
                                thumbnail.LoadImage(url, null);
                            });
                        }

                    }
                    else
                    {
                        m_title.SetText(emd.title);
                        // サムネ
                        string url = emd.GetUrl(3);
                        if (DownloadManager.IsCached(url))
                        {
                            thumbnail.LoadImage(url, null);
                        }
                        else
                        {
                            url = emd.GetUrl(2);
                            thumbnail.LoadImage(url, () =>
                            {
                                url = emd.GetUrl(3);
                                thumbnail.LoadImage(url, null);
                            });
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Shares a fixed landing link through the Facebook SDK with an empty title and
        /// description; the outcome is only logged in ShareCallback.
        /// </summary>
        public void OnShareFacebook()
        {
            System.Uri uri = new System.Uri("http://app.storyapp.example/land.html");
            Facebook.Unity.FB.ShareLink(uri, string.Empty, string.Empty, null, ShareCallback);
        }

        void ShareCallback(Facebook.Unity.IShareResult result)
        {
            // Cancellation and errors are reported together. A success may or may not carry a post
            // id, so the two success cases are logged separately.
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("ShareLink Error: " + result.Error);
            }
            else if (!string.IsNullOrEmpty(result.PostId))
            {
                // Print post identifier of the shared content
                Debug.Log(result.PostId);
                Debug.Log(result.RawResult);
            }
            else
            {
                // Share succeeded without postID
                Debug.Log("ShareLink success!");
                Debug.Log(result.RawResult);
            }
            
        }

        /**
         * Restart ep
         */
        public void OnRestartEpisode()
        {
            // Restarts the chapter recorded in the save, not the next one. When a save exists, its
            // slot replaces the default slot, so the request and the later reload use the same
            // slot.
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
                    // チケットの手持ち数があるとき・またはチャプターが1の場合
                    if (UserDataManager.Instance.UserStatus.TicketNum > 0 || chapterId == 1)
                    {
                        GlobalSceneManager.ShowConfirmModal(
                            MasterDataManager.Instance.I18N("RESTART_CONFIRM_MESSAGE"),
                            () =>
                            {
                                GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                                // On success the loading overlay and this modal are hidden, the
                                // save is read again after the request, and the game starts only
                                // if a save is found. On failure only the overlay is hidden and
                                // the modal stays open.
                                ApiManager.Instance.RequestUserStoryRestart(dmd.DramaId, emd.EpisodeId, chapterId, saveSlot, () =>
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
                            }, true);
                    }
                    else
                    {
                        GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET, null, null, true);
                    }

                }
            }
        }

        /// <summary>
        /// Refresh runs every frame while this modal is active, so the countdown label updates
        /// without a separate timer.
        /// </summary>
        private void Update()
        {
            Refresh();
        }

        public void Refresh()
        {
            double now = TimeUtil.SecondsSinceEpoch;
            // Remaining seconds are the next timestamp minus the current time truncated to whole
            // seconds, clamped to zero once that time has passed.
            int cooldown = (int)(UserDataManager.Instance.UserStoryStatus.nextTimestamp - (long)now);
            cooldown = cooldown > 0 ? cooldown : 0;
            System.TimeSpan t = System.TimeSpan.FromSeconds(cooldown);

            if (cooldown > 0)
            {
                // With a day or more left the format is days:hours:minutes:seconds, so 90061
                // seconds gives 01:01:01:01. Otherwise it is hours:minutes:seconds, so 3725 gives
                // 01:02:05.
                if (t.Days > 0)
                {
                    m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", t.Days, t.Hours, t.Minutes, t.Seconds);
                }
                else
                {
                    m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
                }
            }
            else
            {
                // A finished countdown shows 00:00:00.
                m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
            }
        }


        /**
         * Start Episode:release episode open chapter
         */
        public void OnStartEpisode()
        {
            if (Data != null && Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
            {
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                EpisodeMasterData emd = (EpisodeMasterData)Data["EpisodeMasterData"];

                // Nếu là pre hoặc đủ tiền, đủ vé thì mở chương mới luôn

                if (UserDataManager.Instance.UserStatus.Ruby >= UserDataManager.Instance.UserStoryStatus.ruby && UserDataManager.Instance.UserStatus.TicketNum > 0)
                {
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
                        // Requests chapter current+1 in the save's slot. Success hides the overlay
                        // and the modal, reloads the save and starts the game; failure only hides
                        // the overlay.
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
                else if (UserDataManager.Instance.UserStatus.TicketNum > 0)
                {
                    // ルビーが足りないポップアップ
                    Dictionary<string, object> _param = new Dictionary<string, object>();
                    // The title entry is passed to the not-enough-ruby modal through its parameter
                    // dictionary.
                    _param.Add("title", MasterDataManager.Instance.I18N("NOT_ENOUGH_RUBY_EPISODE_START"));
                    GlobalSceneManager.ShowModal<ModalNotEnoughRuby>(ModalName.MODAL_NOT_ENOUGH_RUBY, _param);
                }
                else
                {
                    //チケットが足りない時
                    GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET, null, null, true);

                }
            }
        }


    }
}
