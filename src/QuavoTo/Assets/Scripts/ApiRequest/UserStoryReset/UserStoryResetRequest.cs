/*
 * Builds a one-command batch asking the server to delete a single episode save, identified by the
 * drama, episode and slot held in SaveData.
 */
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStoryResetRequest : ApiRequest {
		public UserStoryResetRequest() { }
		public UserSaveData SaveData { get; set; }  // セーブを削除するエピソードのセーブデータ

		public override IList<MessagePackObject> packed {
			get {
				IList<MessagePackObject> list = new List<MessagePackObject>();
				MessagePackObjectDictionary dic;

				// 050006 対象のドラマセーブを削除する
				dic = new MessagePackObjectDictionary();
				dic.Add(new MessagePackObject("id"), new MessagePackObject("050006"));
				// SaveData must be set before packed is read. Its three ids are sent as decimal
				// strings, so a slot of 2 goes out as "2".
				dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(SaveData.DramaId.ToString()));
				dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString()));
				dic.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveData.SaveSlot.ToString()));
				list.Add(new MessagePackObject(dic));

				return list;
			}
		}

	}
}
