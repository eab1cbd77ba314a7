/*
 * Packs the end of a story from one UserSaveData as three ordered entries: 050017 with drama,
 * episode and chapter, 050004 with the full save position and data, and the 050001 entry marked
 * load. SaveData must be set before packed is read; a null value throws at the first entry.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class UserStoryEndRequest : ApiRequest
	{
		public UserStoryEndRequest(){}

		public UserSaveData SaveData { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// ストーリー終了更新
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050017"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(SaveData.DramaId.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(SaveData.ChapterId.ToString()));
				param.Add(new MessagePackObject(dic1));

				// ストーリーセーブ
				var dic2 = new MessagePackObjectDictionary();
				// This entry repeats drama, episode and chapter from the first, adding story,
				// point, command and save slot as decimal strings and the result of Data.ToJson
				// under data, e.g. Point 15 goes as "15".
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("050004"));
				dic2.Add(new MessagePackObject("drama_id"), new MessagePackObject(SaveData.DramaId.ToString()));
				dic2.Add(new MessagePackObject("episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString()));
				dic2.Add(new MessagePackObject("story_id"), new MessagePackObject(SaveData.StoryId.ToString()));
				dic2.Add(new MessagePackObject("point"), new MessagePackObject(SaveData.Point.ToString()));
				dic2.Add(new MessagePackObject("chapter_id"), new MessagePackObject(SaveData.ChapterId.ToString()));
				dic2.Add(new MessagePackObject("command_id"), new MessagePackObject(SaveData.CommandId.ToString()));
				dic2.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveData.SaveSlot.ToString()));
				dic2.Add(new MessagePackObject("data"), new MessagePackObject(SaveData.Data.ToJson()));
				param.Add(new MessagePackObject(dic2));

				// load
				var dic3 = new MessagePackObjectDictionary();
				dic3.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic3));

				return param;
			}
		}
	}
}
