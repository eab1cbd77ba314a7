/*
 * Keeps per-user state in a singleton: the server user status, the device's local settings, the
 * next-chapter schedule, pending bonuses and per-product counts. Server responses arrive through
 * the Response methods, which unpack MessagePack; the status is also written to a binary file
 * under the persistent data path, and the local settings are saved as JSON. Awake loads both
 * files, and the UserStatus and UserLocal properties also load lazily while still null. Update
 * polls the ticket refill time and asks ApiManager for a refill, spacing retries by
 * REFILL_RETRY_SECONDS. Bonuses are shown as a chain of modals, one per reward.
 */
using MsgPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// ユーザデータ管理。
    /// サーバのユーザステータス（050001）、端末のローカル設定、エピソードのスケジュール、ボーナス、単品課金の所持数を持つ。
    /// </summary>
    public class UserDataManager : SingletonMonoBehaviour<UserDataManager>
    {
        #region Constant
        private const string USER_DATA_DIRECTORY = "data";
        private const string USER_LOCAL_FILE = "user_local.json";
        /// <summary>
        /// There are two status files, one for each server. UserStatusPath chooses between them
        /// from UseDev, so after changing UseDev the next load or save uses the other file.
        /// </summary>
        private const string USER_STATUS_FILE = "user_status";
        private const string USER_STATUS_DEV_FILE = "user_status_dev";

        /// <summary> ボーナスの表示に使うモーダル </summary>
        private const string MODAL_RUBY_PRIZE = "Prefabs/Modals/ModalRubyPrize";
        private const string MODAL_TICKET_PRIZE = "Prefabs/Modals/ModalTicketPrize";

        /// <summary> チケット回復リクエストの再送間隔（秒） </summary>
        private const float REFILL_RETRY_SECONDS = 60f;
        #endregion

        #region Nested Class
        /// <summary>
        /// 次のチャプターのスケジュール（エピソード開始 050013 のレスポンス）
        /// </summary>
        public class StoryStatus
        {
            /// <summary> 次のチャプターが公開済みか </summary>
            public bool available = true;
            /// <summary> 先読みに必要なルビー数（0 なら先読み不可） </summary>
            public int ruby = 0;
            /// <summary> 次のチャプターの公開時刻（UNIX 秒） </summary>
            public long nextTimestamp = 0;
        }

        /// <summary>
        /// ボーナス 1 件（資産グループ ID と数）
        /// </summary>
        private class Reward
        {
            /// <summary>
            /// Both fields default to 0. UnpackRewards keeps a Reward only when Num is above 0.
            /// </summary>
            public int AssetGroupId;
            public int Num;
        }
        #endregion

        #region Field
        private UserStatusData userStatus = null;
        private UserLocalData userLocal = null;
        private StoryStatus userStoryStatus = new StoryStatus();
        /// <summary>
        /// The reference is readonly, and LocalProducts hands out this same instance. Entries
        /// written through that property are therefore what GetLocalProductNum reads.
        /// </summary>
        private readonly Dictionary<int, int> localProducts = new Dictionary<int, int>();

        /// <summary>
        /// Each response replaces these lists rather than merging into them. AnnounceEpisodeBonus
        /// takes episodeBonus and resets it.
        /// </summary>
        private List<Reward> loginBonus = new List<Reward>();
        private List<Reward> episodeBonus = new List<Reward>();

        /// <summary>
        /// isRefillRequesting blocks a second request while one is in flight.
        /// nextRefillRequestTime, in realtimeSinceStartup seconds, holds off the next request until
        /// 60 seconds after the last reply. Its start value of 0 lets the first due check fire at
        /// once.
        /// </summary>
        private bool isRefillRequesting = false;
        private float nextRefillRequestTime = 0f;
        #endregion

        #region Property
        /// <summary> サーバのユーザステータス（ログイン前は端末に保存した値） </summary>
        public UserStatusData UserStatus
        {
            get
            {
                // Loads on first access if Awake has not run yet or the status was never set, so
                // this getter can touch the disk.
                if (userStatus == null)
                {
                    LoadUserStatusData();
                }
                return userStatus;
            }
        }

        /// <summary> 端末のローカル設定 </summary>
        public UserLocalData UserLocal
        {
            get
            {
                // Same lazy load as UserStatus. LoadUserLocalData never leaves userLocal null, so
                // the getter returns a value even when the file is missing or broken.
                if (userLocal == null)
                {
                    LoadUserLocalData();
                }
                return userLocal;
            }
        }

        /// <summary> 次のチャプターのスケジュール </summary>
        public StoryStatus UserStoryStatus
        {
            get { return userStoryStatus; }
        }

        /// <summary> 開発サーバを使うか </summary>
        public bool UseDev
        {
            // Both accessors go through UserLocal, so they may trigger a load. Setting the value
            // does not save it; SaveUserLocalData must be called to keep it across runs.
            get { return UserLocal.UseDev; }
            set { UserLocal.UseDev = value; }
        }

        /// <summary> 単品課金の所持数（商品 ID → 数） </summary>
        public IDictionary<int, int> LocalProducts
        {
            get { return localProducts; }
        }
        #endregion

        #region Unity Method
        public void Awake()
        {
            // A second instance removes only this component, not its GameObject, and skips
            // loading, so the first instance's data stays untouched.
            if (this != Instance)
            {
                Destroy(this);
                return;
            }

            // Local data is loaded first because UserStatusPath reads UseDev from UserLocal to
            // decide which status file LoadUserStatusData opens.
            LoadUserLocalData();
            LoadUserStatusData();
        }

        private void Update()
        {
            // 無料チケットの回復時刻を過ぎたらサーバに回復を依頼する
            if (!IsRefillingTicket() || GetTimeTillRefillTicekt() > 0 || isRefillRequesting)
            {
                return;
            }
            if (Time.realtimeSinceStartup < nextRefillRequestTime)
            {
                return;
            }
            var api = SingletonMonoBehaviour<ApiManager>.Instance;
            // Without ApiManager nothing is marked as requesting, so the same check runs again on
            // the next frame.
            if (api == null)
            {
                return;
            }

            isRefillRequesting = true;
            // Success and failure share this callback. Both clear the flag and push the next
            // attempt 60 seconds out, so while the status still shows the refill time as passed, a
            // request goes out once a minute.
            Action done = () =>
            {
                isRefillRequesting = false;
                nextRefillRequestTime = Time.realtimeSinceStartup + REFILL_RETRY_SECONDS;
            };
            api.RequestTicketRefill(done, done);
        }
        #endregion

        #region Save / Load
        private static string GetUserDataPath(string fileName)
        {
            return FileUtil.CombinePath(FileIOManager.PersistentDataPath, USER_DATA_DIRECTORY, fileName);
        }

        private string UserStatusPath
        {
            get { return GetUserDataPath(UseDev ? USER_STATUS_DEV_FILE : USER_STATUS_FILE); }
        }

        /// <summary>
        /// ローカル設定を JSON で保存する。
        /// </summary>
        public void SaveUserLocalData()
        {
            string json;
            // If conversion fails, nothing is written and any earlier file stays as it was.
            if (!UserLocal.ToJson(out json))
            {
                Debug.LogWarning("SaveUserLocalData: cannot convert to JSON");
                return;
            }

            string path = GetUserDataPath(USER_LOCAL_FILE);
            try
            {
                FileUtil.CreateDirectoryIfNotExist(path);
                // Write errors are only logged. The caller cannot tell whether the settings
                // reached the disk.
                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Debug.LogWarning("SaveUserLocalData: " + e.Message);
            }
        }

        /// <summary>
        /// ローカル設定を読み込む。無い、または読めない時は初期値。
        /// </summary>
        public void LoadUserLocalData()
        {
            UserLocalData data = null;
            string path = GetUserDataPath(USER_LOCAL_FILE);
            try
            {
                // A missing file is not an error: data stays null and the defaults are used
                // without a warning.
                if (File.Exists(path))
                {
                    // A failed parse is logged. Whatever FromJson placed in data is still used,
                    // and only a null result falls back to a new UserLocalData below.
                    if (!UserLocalData.FromJson(File.ReadAllText(path), out data))
                    {
                        Debug.LogWarning("LoadUserLocalData: cannot read " + path);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("LoadUserLocalData: " + e.Message);
                data = null;
            }

            // This guarantees a non-null settings object and a non-null DownloadFirstList, so
            // callers can add to the list without checking for null.
            userLocal = data ?? new UserLocalData();
            if (userLocal.DownloadFirstList == null)
            {
                userLocal.DownloadFirstList = new List<int>();
            }
        }

        /// <summary>
        /// 端末に保存した最後のユーザステータスを読み込む（ログイン前の言語 ID など）。無い時は初期値。
        /// </summary>
        public void LoadUserStatusData()
        {
            // A fresh object is the result when the file is absent. The path depends on UseDev,
            // which may load the local settings first.
            var status = new UserStatusData();
            string path = UserStatusPath;
            try
            {
                if (File.Exists(path))
                {
                    // The whole file is read into memory before parsing, and the file handle is
                    // released before status.Read runs.
                    using (var reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(path))))
                    {
                        status.Read(reader);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("LoadUserStatusData: " + e.Message);
                // If Read throws part way through, the partly filled object is thrown away and the
                // defaults are used, so no mix of old and default values remains.
                status = new UserStatusData();
            }
            userStatus = status;
        }

        private void SaveUserStatusData()
        {
            // Status is saved to the dev or normal file according to the current UseDev.
            string path = UserStatusPath;
            try
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        // The status is serialized into memory first, and the file is written only
                        // after Write completes. A Write that throws therefore leaves the old file
                        // in place. Disposing the writer flushes it, and MemoryStream.ToArray
                        // still works on the closed stream.
                        userStatus.Write(writer);
                    }
                    FileUtil.CreateDirectoryIfNotExist(path);
                    File.WriteAllBytes(path, stream.ToArray());
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("SaveUserStatusData: " + e.Message);
            }
        }
        #endregion

        #region Response
        /// <summary>
        /// ユーザステータス（050001 の値）を反映する。
        /// </summary>
        public void ResponseUserStatusRequest(MessagePackObject value)
        {
            // A value that is not a map is ignored: the previous status is kept and nothing is
            // saved.
            if (!value.IsDictionary)
            {
                return;
            }
            userStatus = UserStatusData.Unpack(value);
            SaveUserStatusData();
        }

        /// <summary>
        /// ログインボーナス（010001 の値の "login_bonus"）を受け取る。
        /// </summary>
        public void ResponseLoginBonus(MessagePackObject value)
        {
            // A response without "login_bonus" yields an empty list, which clears any bonus held
            // before.
            loginBonus = UnpackRewards(value, "login_bonus");
        }

        /// <summary>
        /// チャプター終了のボーナス（050017 の値の "bonus"）を受け取る。
        /// </summary>
        public void ResponseEpisodeBonus(MessagePackObject value)
        {
            // A response without "bonus" clears any episode bonus still waiting to be announced.
            episodeBonus = UnpackRewards(value, "bonus");
        }

        /// <summary>
        /// 次のチャプターのスケジュール（レスポンス全体の 050013）を受け取る。
        /// </summary>
        public void ResponseEpisodeSchedule(MessagePackObject response)
        {
            var status = new StoryStatus();
            // This method takes the whole response and looks for the "050013" entry itself. If
            // that entry is missing or is not a map, the schedule becomes the defaults: available,
            // ruby 0, nextTimestamp 0.
            var root = response.IsDictionary ? response.AsDictionary() : null;
            if (root != null)
            {
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in root)
                {
                    if (!string.Equals("050013", pair.Key.AsString()) || !pair.Value.IsDictionary)
                    {
                        continue;
                    }
                    foreach (KeyValuePair<MessagePackObject, MessagePackObject> item in pair.Value.AsDictionary())
                    {
                        string key = item.Key.AsString();
                        if (string.Equals("available", key))
                        {
                            status.available = item.Value.AsBoolean();
                        }
                        else if (string.Equals("ruby", key))
                        {
                            status.ruby = item.Value.AsInt32();
                        }
                        else if (string.Equals("next_timestamp", key))
                        {
                            status.nextTimestamp = item.Value.AsInt64();
                        }
                    }
                }
            }
            // The schedule is replaced, not updated field by field. Keys missing from this
            // response fall back to the defaults rather than to earlier values.
            userStoryStatus = status;
        }

        /// <summary>
        /// ボーナスのリスト [{"asset_group_id": i, "num": i}, …] を読む。
        /// </summary>
        private static List<Reward> UnpackRewards(MessagePackObject value, string listKey)
        {
            // For example,
            // {"bonus":[{"asset_group_id":2,"num":50},{"asset_group_id":3,"num":0},5]} read with
            // listKey "bonus" gives one reward (group 2, 50). The zero count and the non-map
            // element are dropped.
            var rewards = new List<Reward>();
            if (!value.IsDictionary)
            {
                return rewards;
            }
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in value.AsDictionary())
            {
                // Only the entry named listKey is read, and only when it is an array. Any other
                // shape gives no rewards.
                if (!string.Equals(listKey, pair.Key.AsString()) || !pair.Value.IsList)
                {
                    continue;
                }
                foreach (MessagePackObject obj in pair.Value.AsList())
                {
                    if (!obj.IsDictionary)
                    {
                        continue;
                    }
                    var reward = new Reward();
                    foreach (KeyValuePair<MessagePackObject, MessagePackObject> item in obj.AsDictionary())
                    {
                        string key = item.Key.AsString();
                        if (string.Equals("asset_group_id", key))
                        {
                            reward.AssetGroupId = item.Value.AsInt32();
                        }
                        else if (string.Equals("num", key))
                        {
                            reward.Num = item.Value.AsInt32();
                        }
                    }
                    // Rewards with a count of 0 or below are dropped, so HasEpisodeBonus is true
                    // only when there is something to show.
                    if (reward.Num > 0)
                    {
                        rewards.Add(reward);
                    }
                }
            }
            return rewards;
        }
        #endregion

        #region Bonus
        /// <summary>
        /// 未表示のチャプター終了ボーナスがあるか
        /// </summary>
        public bool HasEpisodeBonus()
        {
            return episodeBonus.Count > 0;
        }

        /// <summary>
        /// チャプター終了ボーナスを 1 件ずつモーダルで表示し、最後に cb を呼ぶ。
        /// </summary>
        public void AnnounceEpisodeBonus(Action cb)
        {
            // The list is taken and reset before any modal opens, so HasEpisodeBonus is false
            // while the modals show. A bonus that arrives meanwhile is kept for a later call
            // instead of being shown twice.
            var rewards = episodeBonus;
            episodeBonus = new List<Reward>();
            AnnounceRewards(rewards, 0, cb);
        }

        /// <summary>
        /// Shows rewards one after another: each modal's close calls next, which shows index + 1.
        /// Once the index passes the end, cb runs. An empty list runs cb at once, and a null cb is
        /// allowed.
        /// </summary>
        private void AnnounceRewards(List<Reward> rewards, int index, Action cb)
        {
            if (index >= rewards.Count)
            {
                cb?.Invoke();
                return;
            }

            Reward reward = rewards[index];
            Action next = () => AnnounceRewards(rewards, index + 1, cb);

            bool inGame = GameManager.Instance != null && GameManager.Instance.IsInGame;
            // A ticket reward shown outside the game while UIManager exists gets ModalTicketPrize,
            // which continues from its close callback. Every other reward, including tickets
            // during the game, goes to ModalRubyPrize with a text message and next as "cbOk".
            if (reward.AssetGroupId == ApiManager.AssetTypes.ticket && !inGame && UIManager.IsInstantiated())
            {
                // チケット演出（メイン画面のキャンバスに載る）
                GlobalSceneManager.ShowModal<ModalTicketPrize>(MODAL_TICKET_PRIZE, null, (data) => next(), false);
                return;
            }

            var param = new Dictionary<string, object>();
            param["title"] = I18N("EPISODE_BONUS_TITLE", "Bonus");
            param["message"] = RewardMessage(reward);
            param["cbOk"] = next;
            GlobalSceneManager.ShowModal<ModalRubyPrize>(MODAL_RUBY_PRIZE, param, null, false);
        }

        private static string RewardMessage(Reward reward)
        {
            string format;
            if (reward.AssetGroupId == ApiManager.AssetTypes.ruby)
            {
                format = I18N("EPISODE_BONUS_RUBY", "You got {0} rubies!");
            }
            else if (reward.AssetGroupId == ApiManager.AssetTypes.ticket)
            {
                format = I18N("EPISODE_BONUS_TICKET", "You got {0} tickets!");
            }
            else
            {
                format = I18N("EPISODE_BONUS_POINT", "You got {0} points!");
            }
            // For example, the format "You got {0} rubies!" with Num 50 gives "You got 50
            // rubies!". A translation without "{0}", such as "Bonus", gives "Bonus 50".
            return format.Contains("{0}") ? string.Format(format, reward.Num) : format + " " + reward.Num;
        }

        /// <summary>
        /// テキストデータに無いキーは既定の文言にする。
        /// </summary>
        private static string I18N(string key, string defaultText)
        {
            var masterData = SingletonMonoBehaviour<MasterDataManager>.Instance;
            string text = (masterData != null) ? masterData.I18N(key) : key;
            // A result equal to the key is treated as a missing translation, as is the case with
            // no MasterDataManager, and both return defaultText.
            return string.Equals(text, key) ? defaultText : text;
        }
        #endregion

        #region Character
        /// <summary>
        /// ドラマ内の主人公の名前を設定する（サーバへは次のセーブ送信で 050015 として送る）。
        /// </summary>
        public void SetCharacterName(string name)
        {
            // Only null is rejected; an empty string is stored like any other name.
            if (name == null)
            {
                return;
            }

            var gm = GameManager.Instance;
            if (gm != null)
            {
                // When no drama save is loaded, the drama is found from GameManager's loaded drama
                // data, otherwise from master data by DeviceUtil.GetPakcageName(). Its save is
                // then loaded or created. If neither lookup finds the drama, only the local
                // default below is changed.
                if (gm.LoadedDramaSaveData == null)
                {
                    DramaMasterData dmd = gm.LoadedDramaData;
                    if (dmd == null && SingletonMonoBehaviour<MasterDataManager>.Instance != null)
                    {
                        dmd = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
                    }
                    if (dmd != null)
                    {
                        gm.LoadedDramaSaveData = gm.LoadDramaSaveDataCreateIfMissing(dmd.DramaId);
                    }
                }

                UserDramaSaveData dramaSave = gm.LoadedDramaSaveData;
                if (dramaSave != null)
                {
                    dramaSave.NickName = name;
                    dramaSave.IsDirty = true;
                    gm.WriteData(dramaSave);
                }
            }

            // 次のドラマの名前入力の初期値
            UserLocal.DefaultName = name;
            SaveUserLocalData();
        }
        #endregion

        #region Ticket
        /// <summary>
        /// 無料チケットの回復待ちか（上限の時はサーバが時刻 0 を返す）
        /// </summary>
        public bool IsRefillingTicket()
        {
            // A NextTicketTimeStamp of 0 or below means no refill is pending. Reading UserStatus
            // may load the status file.
            return UserStatus != null && UserStatus.NextTicketTimeStamp > 0;
        }

        /// <summary>
        /// 次の無料チケットまでの秒数（回復待ちでなければ -1）
        /// </summary>
        public double GetTimeTillRefillTicekt()
        {
            if (!IsRefillingTicket())
            {
                return -1;
            }
            // For example, NextTicketTimeStamp 2000 and a current time of 1940 give 60 seconds.
            // Once the time has passed the result turns negative, which is what lets Update send
            // the refill request.
            return UserStatus.NextTicketTimeStamp - TimeUtil.SecondsSinceEpoch;
        }
        #endregion

        #region Local Product
        /// <summary>
        /// 単品課金の所持数
        /// </summary>
        public int GetLocalProductNum(LocalProductMasterData product)
        {
            int num;
            // A null product and an ID with no entry both give 0.
            if (product != null && localProducts.TryGetValue(product.ID, out num))
            {
                return num;
            }
            return 0;
        }
        #endregion
    }
}
