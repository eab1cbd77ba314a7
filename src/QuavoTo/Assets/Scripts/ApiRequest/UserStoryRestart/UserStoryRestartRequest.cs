/*
 * Supplies the batched request sent when a saved story is restarted. packed creates a new list on
 * each read holding four command maps, 050009, 050001, 050005 and 050014, in that order. It
 * matches the open request in fields and layout and differs only in the id of the first command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStoryRestartRequest : ApiRequest {
		public UserStoryRestartRequest() { }
			public Int32 DramaId { get; set; }
			public Int32 EpisodeId { get; set; }
			public Int32 ChapterId { get; set; }
			public Int32 SaveSlot { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				IList<MessagePackObject> list = new List<MessagePackObject>();
				MessagePackObjectDictionary dic;
				// 050009 対象のセーブデータが存在するかチェック
				dic = new MessagePackObjectDictionary();
				// DramaId, EpisodeId, ChapterId and SaveSlot are read when packed is evaluated,
				// not when they are set, so all must be assigned first. Each is sent as its
				// decimal string.
				dic.Add(new MessagePackObject("id"), new MessagePackObject("050009"));
				dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				dic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterId.ToString()));
				dic.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveSlot.ToString()));
				list.Add(new MessagePackObject(dic));

				// 050001 ユーザー情報
				dic = new MessagePackObjectDictionary();
				dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				list.Add(new MessagePackObject(dic));

				// 050005 ドラマセーブ取得
				dic = new MessagePackObjectDictionary();
				dic.Add(new MessagePackObject("id"), new MessagePackObject("050005"));
				dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				list.Add(new MessagePackObject(dic));

				// 050014 ドラマセーブデータ
				dic = new MessagePackObjectDictionary();
				// Only the drama id goes into this command, so it does not depend on the episode,
				// chapter or slot.
				dic.Add(new MessagePackObject("id"), new MessagePackObject("050014"));
				dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				list.Add(new MessagePackObject(dic));

				return list;
			}
		}

	}
}
