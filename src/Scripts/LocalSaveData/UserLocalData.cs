/*
 * Keeps device-local settings and state in private serialized fields behind plain get/set
 * properties. These cover login and review-prompt times, a dev-environment switch, audio and
 * dialog settings, language choice, the last played drama and episode, and a download-first list.
 * ToJson and FromJson convert the whole object with LitJson and report failure through a false
 * return instead of throwing. Before converting, ToJson registers an exporter that writes floats
 * as doubles and FromJson registers an importer that turns doubles back into floats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;

using UnityEngine;

namespace QuavoTo
{
    [Serializable]
    public class UserLocalData
    {
        [SerializeField]
        private double lastLoginAt = 0;

        [SerializeField]
        private double lastPopupReviewAt = 0;

        [SerializeField]
        private bool isReviewed = false;

        /// <summary>
        /// Stored flag only; UseDev reports it as true only in a debug build.
        /// </summary>
        [SerializeField]
        private bool useDev = false;

        /// <summary>
        /// 男性キャラの名称
        /// </summary>
        [SerializeField]
        private string defaultName;

        [SerializeField]
        private bool isChoiced = false;

        /// <summary>
        /// ゲーム中のフラグ
        /// </summary>
        [SerializeField]
        private bool inGameFlg = false;

        #region Volume

        [SerializeField]
        private float mainVolume = 1.0f;

        [SerializeField]
        private float bgmVolume = 1.0f;

        [SerializeField]
        private float voiceVolume = 1.0f;

        [SerializeField]
        private float sfxVolume = 1.0f;

        /// <summary>
        /// Defaults are 0.7 for the dialog box alpha and 0.5 for the auto-advance speed; the
        /// setters store values unchanged.
        /// </summary>
        [SerializeField]
        private float dialogBoxAlpha = 0.7f;

        [SerializeField]
        private float autoDialogSpeed = 0.5f;

        /// <summary>
        /// Null until set, since neither its initialiser nor the constructor assigns it.
        /// </summary>
        [SerializeField]
        private string langCode;

        [SerializeField]
        private bool langCodeFirstSelection = false;

        // 最後に再生した episode_id. 再生していない場合は 0.
        [SerializeField]
        private int lastPlayedEpisodeId = 0;

        // ダウンロード優先する drama_id のリスト
        [SerializeField]
        private List<int> downloadFirstList;

        [SerializeField]
        private int lastPlayedDramaId = 0;

        #endregion Volume


        public UserLocalData()
        {
            // The constructor gives a non-null empty list, which IsDownloadFirst and
            // SetDownloadFirstFlg rely on; after null is assigned through DownloadFirstList, both
            // throw.
            downloadFirstList = new List<int>();
            inGameFlg = false;
            lastPlayedDramaId = 0;
            LastPlayedEpisodeId = 0;
            lastPopupReviewAt = 0d;
            // defaultName starts as an empty string rather than null.
            defaultName = string.Empty;
        }

        #region データ

        public double LastLoginAt
        {
            get => lastLoginAt;
            set { lastLoginAt = value; }
        }

        public double LastPopupReviewAt
        {
            get => lastPopupReviewAt;
            set { lastPopupReviewAt = value; }
        }

        public bool IsReviewed
        {
            get => isReviewed;
            set { isReviewed = value; }
        }

        /// <summary>
        /// 開発中環境で使うか
        /// </summary>
        public bool UseDev
        {
            // True only when the stored flag is set and Debug.isDebugBuild is true, so a saved
            // true has no effect in a release build; the setter stores the raw flag.
            get => useDev && Debug.isDebugBuild;
            set { useDev = value; }
        }

        /// <summary>
        /// デフォルトキャラの名称
        /// </summary>
        public string DefaultName
        {
            get => defaultName;
            set { defaultName = value; }
        }

        public bool IsChoiced
        {
            get => isChoiced;
            set { isChoiced = value; }
        }

        /// <summary>
        /// ゲーム中か
        /// </summary>
        public bool InGame
        {
            get => inGameFlg;
            set
            {
                inGameFlg = value;
            }
        }

        #endregion データ

        #region Volume

        public float MainVolume
        {
            get => mainVolume;
            set { mainVolume = value; }
        }

        public float BGMVolume
        {
            get => bgmVolume;
            set { bgmVolume = value; }
        }

        public float VoiceVolume
        {
            get => voiceVolume;
            set { voiceVolume = value; }
        }

        public float SFXVolume
        {
            get => sfxVolume;
            set { sfxVolume = value; }
        }

        public float DialogBoxAlpha
        {
            get => dialogBoxAlpha;
            set { dialogBoxAlpha = value; }
        }

        public float AutoDialogSpeed
        {
            get => autoDialogSpeed;
            set { autoDialogSpeed = value; }
        }

        public string LangCode
        {
            get => langCode;
            set { langCode = value; }
        }

        public bool LangCodeFirstSelection
        {
            get => langCodeFirstSelection;
            set { langCodeFirstSelection = value; }
        }

        public int LastPlayedEpisodeId
        {
            get => lastPlayedEpisodeId;
            set { lastPlayedEpisodeId = value; }
        }

        public List<int> DownloadFirstList
        {
            get => downloadFirstList;
            set { downloadFirstList = value; }
        }

        public int LastPlayedDramaId
        {
            get => lastPlayedDramaId;
            set { lastPlayedDramaId = value; }
        }

        #endregion Volume

        public bool IsDownloadFirst(int dramaId)
        {
            // Linear scan; true if the id appears at least once.
            return downloadFirstList.Any(v => v == dramaId);
        }

        public void SetDownloadFirstFlg(int dramaId, bool flg)
        {
            // Changes the list only when the state differs, so this method never adds a duplicate.
            // Example: with [3], SetDownloadFirstFlg(3, true) leaves [3], and
            // SetDownloadFirstFlg(3, false) gives [].
            if (IsDownloadFirst(dramaId) && !flg)
            {
                downloadFirstList.Remove(dramaId);
            }
            else if (!IsDownloadFirst(dramaId) && flg)
            {
                downloadFirstList.Add(dramaId);
            }
        }

        /// <summary>
        /// JSON形式にして取得
        /// </summary>
        /// <returns></returns>
        public bool ToJson(out string json)
        {
            try
            {
                // Registers a float exporter writing each value as a double and a decimal exporter
                // writing it as a string; the registration repeats on every call.
                JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
                JsonMapper.RegisterExporter<decimal>((obj, writer) => writer.Write(Convert.ToString(obj)));
                json = JsonMapper.ToJson(this);
                return true;
            }
            catch (Exception)
            {
                // On any exception, json is empty and false is returned, so callers must check the
                // result before using the string.
                json = "";
                return false;
            }
        }

        /// <summary>
        /// JSONを読み込み
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static bool FromJson(string json, out UserLocalData uld)
        {
            try
            {
                // The importer turns JSON doubles into float fields; for example a stored 0.7 is
                // read as a double and becomes 0.7f. On failure, uld is null.
                JsonMapper.RegisterImporter<double, float>(Convert.ToSingle);
                JsonMapper.RegisterImporter<double, float>(Convert.ToSingle);
                uld = JsonMapper.ToObject<UserLocalData>(json);
                return true;
            }
            catch (Exception)
            {
                uld = null;
                return false;
            }
        }
    }
}
