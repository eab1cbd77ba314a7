/*
 * Turns the server's search reply into a DramaSearchResponse. It scans the reply map for the
 * 020005 entry and unpacks each item of that entry's first list into a SimpleDramaMasterData in
 * DramaList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class DramaSearchResponse : ApiResponse {
		public DramaSearchResponse() { }
		public List<SimpleDramaMasterData> DramaList { get; set; }

		public static DramaSearchResponse Unpack(MessagePackObject obj) {
			DramaSearchResponse response = new DramaSearchResponse();

			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 検索機能
				// レスポンスは配列２個分ある＞0番目が検索した情報で1番目がWordPressのデータ
				if (string.Equals("020005", unpackKey)) {
					IList<MessagePackObject> rootList = unpackValue.AsList();
					response.DramaList = new List<SimpleDramaMasterData>();
					// Only element 0 is read. rootList must hold at least one element, or the
					// index throws. If 020005 is absent, DramaList stays null.
					foreach (MessagePackObject master in rootList[0].AsList()) {
						SimpleDramaMasterData data = SimpleDramaMasterData.Unpack(master);
						response.DramaList.Add(data);
					}
				}
			}

			return response;
		}
	}
}
