/*
 * Buffers analytics entries in static lists and hands them to the request cycle in batches.
 * PushData wraps an object with its type name and a timestamp and adds it to queue. A sender
 * checks IsPickable, calls SyncStart, sends the JSON from PickData, passes the response to Unpack
 * and then calls SyncEnd. Picked entries move from queue to sending; they are dropped once Unpack
 * sees an acknowledgment, and otherwise SyncEnd puts them back at the front of queue.
 */
using LitJson;
using MsgPack;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    /// <summary>
    /// プレイ状態の収集。PushData で溜めたデータは次の API 通信に 011002（json）として載せて送る（ApiManager.SendRequest）。
    /// 送信に失敗した分は次の通信で送り直す。
    /// </summary>
    public static class AnalyticsHelper
    {
        #region Constant
        /// <summary> 溜めておく件数の上限（古いものから捨てる） </summary>
        private const int MAX_QUEUE_COUNT = 200;

        /// <summary> 送信の API ID </summary>
        private const string API_ID = "011002";
        #endregion

        #region Field
        /// <summary> 未送信のデータ </summary>
        private static readonly List<Dictionary<string, object>> queue = new List<Dictionary<string, object>>();

        /// <summary> 送信中のデータ </summary>
        private static readonly List<Dictionary<string, object>> sending = new List<Dictionary<string, object>>();

        /// <summary> 送信中か </summary>
        private static bool isSyncing = false;
        #endregion

        #region Public Method
        /// <summary>
        /// データを溜める。
        /// </summary>
        /// <param name="data">送るデータ（公開フィールドを JSON にする）</param>
        /// <param name="unique">true なら同じ内容のデータが未送信で溜まっている時は追加しない（状態の再適用で同じログが繰り返されるため）</param>
        public static void PushData(object data, bool unique = false)
        {
            if (data == null)
            {
                return;
            }

            var entry = new Dictionary<string, object>();
            entry["type"] = data.GetType().Name;
            entry["time"] = (long)TimeUtil.SecondsSinceEpoch;
            entry["data"] = data;

            if (unique)
            {
                string type = (string)entry["type"];
                string json = JsonMapper.ToJson(data);
                // Duplicates are matched on the type name plus the JSON of the data, across both
                // unsent and in-flight entries, so an entry that is being sent also blocks a
                // repeat.
                bool exists = queue.Concat(sending).Any(E => string.Equals((string)E["type"], type) && string.Equals(JsonMapper.ToJson(E["data"]), json));
                if (exists)
                {
                    return;
                }
            }

            queue.Add(entry);
            // The cap drops the oldest entries from the front: with 200 entries queued, a 201st
            // push removes index 0 and leaves 200.
            if (queue.Count > MAX_QUEUE_COUNT)
            {
                queue.RemoveRange(0, queue.Count - MAX_QUEUE_COUNT);
            }
        }

        /// <summary>
        /// 送るデータがあり、送信中でないか
        /// </summary>
        public static bool IsPickable()
        {
            // False between SyncStart and SyncEnd, so callers that check it don't start a second
            // batch while one is in flight.
            return !isSyncing && queue.Count > 0;
        }

        /// <summary>
        /// 送信開始
        /// </summary>
        public static void SyncStart()
        {
            isSyncing = true;
        }

        /// <summary>
        /// 溜めたデータを JSON の配列で取り出す（取り出した分は送信中になる）。
        /// </summary>
        public static string PickData()
        {
            // The returned JSON array is the whole sending list, and these entries stay there
            // until Unpack clears them or SyncEnd requeues them.
            sending.AddRange(queue);
            queue.Clear();
            return JsonMapper.ToJson(sending);
        }

        /// <summary>
        /// レスポンスに 011002 の結果があれば送信済みとする。
        /// </summary>
        public static void Unpack(MessagePackObject response)
        {
            if (!response.IsDictionary)
            {
                return;
            }
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in response.AsDictionary())
            {
                // Any non-nil value other than false under the 011002 key counts as success and
                // clears the whole in-flight batch; a missing key, nil or false leaves the batch
                // for SyncEnd to requeue.
                if (string.Equals(API_ID, pair.Key.AsString()) && !pair.Value.IsNil && !pair.Value.Equals(new MessagePackObject(false)))
                {
                    sending.Clear();
                }
            }
        }

        /// <summary>
        /// 送信終了。送れなかった分は次の送信に回す。
        /// </summary>
        public static void SyncEnd()
        {
            if (sending.Count > 0)
            {
                // Entries that were not acknowledged go back ahead of anything pushed during the
                // send, which keeps the queue oldest first, so the cap below trims them first.
                // E.g. 150 returned plus 80 new gives 230, and the first 30 returned entries are
                // dropped.
                queue.InsertRange(0, sending);
                sending.Clear();
                if (queue.Count > MAX_QUEUE_COUNT)
                {
                    queue.RemoveRange(0, queue.Count - MAX_QUEUE_COUNT);
                }
            }
            isSyncing = false;
        }
        #endregion
    }
}
