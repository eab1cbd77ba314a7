/*
 * Sends Firebase Analytics events. Some are sent on every call and others at most once per
 * device's PlayerPrefs. A one-time event is first marked in PlayerPrefs under "firebase_" plus the
 * event name, then logged, so later calls skip it. LogRetention instead stores the first day and
 * the last reported day as day numbers counted from the epoch seconds.
 */
using Firebase.Analytics;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// Firebase Analytics へのイベント送信。初回のみのイベントは PlayerPrefs に記録して一度だけ送る。
    /// </summary>
    public static class FirebaseManager
    {
        #region Constant
        private const string EVENT_LOGIN = "login";
        private const string EVENT_RETENTION = "retention";
        private const string EVENT_REFILL_TICKET = "refill_ticket";
        private const string EVENT_FIRST_DOWNLOAD_START = "first_download_start";
        private const string EVENT_FIRST_DOWNLOAD_END = "first_download_end";
        private const string EVENT_FIRST_CHAPTER_END = "first_chapter_end";
        private const string EVENT_CHAPTER_END = "chapter_end";
        private const string EVENT_FIRST_DRAMA = "first_drama";

        private const string PARAM_DAY = "day";
        private const string PARAM_CHAPTER_ID = "chapter_id";
        private const string PARAM_DRAMA_ID = "drama_id";

        /// <summary> PlayerPrefs のキーの接頭辞 </summary>
        private const string PREFS_PREFIX = "firebase_";
        private const string PREFS_FIRST_DAY = PREFS_PREFIX + "first_day";
        private const string PREFS_RETENTION_DAY = PREFS_PREFIX + "retention_day";

        private const double SECONDS_PER_DAY = 86400d;
        #endregion

        #region Public Method
        public static void LogLoginEvent()
        {
            FirebaseAnalytics.LogEvent(EVENT_LOGIN);
        }

        /// <summary>
        /// 継続日数（初回ログインからの日数）を 1 日 1 回送る。
        /// </summary>
        public static void LogRetention()
        {
            // The int cast truncates, e.g. 190000 seconds / 86400 = 2.19 gives day 2, so the day
            // number changes at each multiple of 86400 seconds.
            int today = (int)(TimeUtil.SecondsSinceEpoch / SECONDS_PER_DAY);
            if (!PlayerPrefs.HasKey(PREFS_FIRST_DAY))
            {
                // The first day is written once and never updated, so it stays the base of the
                // retention count.
                PlayerPrefs.SetInt(PREFS_FIRST_DAY, today);
            }
            // Returns early when today has already been reported, so repeated calls on one day
            // send nothing.
            if (PlayerPrefs.HasKey(PREFS_RETENTION_DAY) && PlayerPrefs.GetInt(PREFS_RETENTION_DAY) == today)
            {
                return;
            }
            PlayerPrefs.SetInt(PREFS_RETENTION_DAY, today);
            PlayerPrefs.Save();

            // The day parameter counts days since the first day: the first run sends 0, and a call
            // three day numbers later sends 3.
            FirebaseAnalytics.LogEvent(EVENT_RETENTION, PARAM_DAY, today - PlayerPrefs.GetInt(PREFS_FIRST_DAY));
        }

        public static void LogRefillTicket()
        {
            FirebaseAnalytics.LogEvent(EVENT_REFILL_TICKET);
        }

        public static void LogFirstDownloadStart()
        {
            LogOnce(EVENT_FIRST_DOWNLOAD_START);
        }

        public static void LogFirstDownloadEnd()
        {
            LogOnce(EVENT_FIRST_DOWNLOAD_END);
        }

        public static void LogFirstChapterEnd()
        {
            LogOnce(EVENT_FIRST_CHAPTER_END);
        }

        public static void LogChapterEnd(int chapterId)
        {
            FirebaseAnalytics.LogEvent(EVENT_CHAPTER_END, PARAM_CHAPTER_ID, chapterId);
        }

        public static void LogFirstDrama(int dramaId)
        {
            if (IsLogged(EVENT_FIRST_DRAMA))
            {
                return;
            }
            // Only the drama id of the very first call is reported; later calls with any other id
            // send nothing.
            MarkLogged(EVENT_FIRST_DRAMA);
            FirebaseAnalytics.LogEvent(EVENT_FIRST_DRAMA, PARAM_DRAMA_ID, dramaId);
        }
        #endregion

        #region Private Method
        private static void LogOnce(string eventName)
        {
            if (IsLogged(eventName))
            {
                return;
            }
            // The flag is written and saved before the event is sent, so the event counts as done
            // even if the send itself does not complete.
            MarkLogged(eventName);
            FirebaseAnalytics.LogEvent(eventName);
        }

        private static bool IsLogged(string eventName)
        {
            // The key is the prefix plus the event name, e.g. "firebase_first_download_start";
            // only its presence matters, and the stored 1 is never read.
            return PlayerPrefs.HasKey(PREFS_PREFIX + eventName);
        }

        private static void MarkLogged(string eventName)
        {
            PlayerPrefs.SetInt(PREFS_PREFIX + eventName, 1);
            PlayerPrefs.Save();
        }
        #endregion
    }
}
