/*
 * Packs a debug story unlock as four ordered entries: 050016 with drama, episode, chapter and save
 * slot, the 050001 entry marked load, 050005 with drama and episode, and 050014 with drama only.
 * All values come from the properties as decimal strings, so unset ones are sent as "0".
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class UserDebugStoryOpenRequest : ApiRequest
	{
		public UserDebugStoryOpenRequest(){}

		public int DramaId { get; set; }

		public int EpisodeId { get; set; }

		public int ChapterId { get; set; }

		public int SaveSlot { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// デバック：ストーリー開放
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050016"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterId.ToString()));
				dic1.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveSlot.ToString()));
				param.Add(new MessagePackObject(dic1));

				// load
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic2));

				// The same DramaId and EpisodeId feed this entry, so with DramaId 4 and EpisodeId
				// 2 both the unlock and this entry carry "4" and "2"; LoginRequest sends 050005
				// and 050014 with package_name instead.
				var dic3 = new MessagePackObjectDictionary();
				dic3.Add(new MessagePackObject("id"), new MessagePackObject("050005"));
				dic3.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic3.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				param.Add(new MessagePackObject(dic3));

				var dic4 = new MessagePackObjectDictionary();
				dic4.Add(new MessagePackObject("id"), new MessagePackObject("050014"));
				dic4.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				param.Add(new MessagePackObject(dic4));

				return param;
			}
		}
	}
}
