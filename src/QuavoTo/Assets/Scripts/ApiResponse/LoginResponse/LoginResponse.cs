/*
 * Applies the login reply to the shared managers. Each known key in the reply map is passed to
 * MasterDataManager or UserDataManager, with 020001 first unpacked into a DramaMasterData, and
 * unknown keys are skipped. After every key is handled, a medium thumbnail download starts for
 * each recommended drama.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MsgPack;
using UnityEngine;

namespace QuavoTo {
	public class LoginResponse : ApiResponse {
		public LoginResponse() { }
		public static void Unpack(MessagePackObject obj) {
			MessagePackObjectDictionary dic = obj.AsDictionary();
			Debug.Log("<color=orange>Received login keys: " + string.Join(",", dic.Select(k => k.Key.ToString()).ToArray()) + "</color>");

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;
                // The same 010001 value feeds both the recommend list and the login bonus, so both
                // handlers receive its full shape.
                if (string.Equals("010001", unpackKey)) {
                    MasterDataManager.Instance.ResponseRecommendDramaList(unpackValue);
                    // ログインボーナスデータを受け取る
                    UserDataManager.Instance.ResponseLoginBonus(unpackValue);
                } else if (string.Equals("020004", unpackKey)) {
					// リソースマスター：ドラマ一覧
					MasterDataManager.Instance.ResponseDramaList(unpackValue);
				} else if (string.Equals("050001", unpackKey)) {
					// ユーザーステータス
					UserDataManager.Instance.ResponseUserStatusRequest(unpackValue);
				} else if (string.Equals("070001", unpackKey)) {
					MasterDataManager.Instance.ResponseLanguageList(unpackValue);
				} else if (string.Equals("020001", unpackKey)) {
					// ドラママスターを受け取る
					DramaMasterData dramaMasterData = DramaMasterData.Unpack(unpackValue);
					MasterDataManager.Instance.SetDramaMasterData(dramaMasterData);
				}
			}

            // おすすめドラマのサムネイルをダウンロードしておく
            if (MasterDataManager.Instance.RecommendDramaList.Count > 0)
            {
                // This loop runs only after the whole map is processed, so it sees the recommend
                // list filled from 010001 in whatever order the keys arrived. GetDramaMasterData
                // must return a master for each recommended DramaId, because GetUrl is called on
                // the result.
                foreach (RecommendDramaData recommendData in MasterDataManager.Instance.RecommendDramaList)
                {
                    DramaMasterData dramaData = MasterDataManager.Instance.GetDramaMasterData(recommendData.DramaId);
                    var url = dramaData.GetUrl(ResourceDataManager.RESOURCE_TYPE.THUMBNAIL_M); // リストに表示するので中サイズ
                    Dictionary<string, object> extraData = new Dictionary<string, object>();
                    DownloadManager.Instance.DownloadTexture(url, extraData);
                }
            }
        }
    }
}
