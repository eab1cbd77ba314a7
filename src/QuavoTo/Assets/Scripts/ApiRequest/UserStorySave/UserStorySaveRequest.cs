/*
 * Builds the batch that uploads story progress. An episode save command (050004) is added only
 * when SaveData exists and is marked dirty. A drama save command (050015) follows only when
 * DramaSaveData exists and is dirty. If neither is dirty, packed returns an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStorySaveRequest : ApiRequest {
		public UserStorySaveRequest() { }
			public UserSaveData SaveData { get; set; }		// セーブするエピソードのセーブデータ
			public UserDramaSaveData DramaSaveData { get; set; }	// セーブするドラマのセーブデータ

		public override IList<MessagePackObject> packed {
			get {
				IList<MessagePackObject> list = new List<MessagePackObject>();
				MessagePackObjectDictionary dic;
				// 050004 エピソードセーブ
				if( SaveData != null && SaveData.IsDirty == true ) {
					dic = new MessagePackObjectDictionary();
					dic.Add(new MessagePackObject("id"), new MessagePackObject("050004"));
					dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(SaveData.DramaId.ToString()));
					dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString()));
					dic.Add(new MessagePackObject("story_id"), new MessagePackObject(SaveData.StoryId.ToString()));
					dic.Add(new MessagePackObject("point"), new MessagePackObject(SaveData.Point.ToString()));
					dic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(SaveData.ChapterId.ToString()));
					dic.Add(new MessagePackObject("command_id"), new MessagePackObject(SaveData.CommandId.ToString()));
					dic.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveData.SaveSlot.ToString()));
					// The data field is left out entirely when Data is null. Otherwise Data is
					// serialised with ToJson and sent as one string, while the other fields go as
					// decimal strings.
					if( SaveData.Data != null ) {
						dic.Add(new MessagePackObject("data"), new MessagePackObject(SaveData.Data.ToJson()));
					}
					list.Add(new MessagePackObject(dic));
				}

				// 050015 ドラマセーブ変更
				if( DramaSaveData!= null && DramaSaveData.IsDirty == true ) {
					dic = new MessagePackObjectDictionary();
					dic.Add(new MessagePackObject("id"), new MessagePackObject("050015"));
					dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaSaveData.DramaId.ToString()));
					// NickName is converted with ToString, so it must not be null whenever
					// DramaSaveData is dirty.
					dic.Add(new MessagePackObject("nickname"), new MessagePackObject(DramaSaveData.NickName.ToString()));
					list.Add(new MessagePackObject(dic));

				}

				return list;
			}
		}

	}
}
