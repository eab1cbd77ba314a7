using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class EpisodeStartRequest : ApiRequest
	{
		public EpisodeStartRequest(){}

		public int DramaId { get; set; }

		public int EpisodeId { get; set; }

		public int ChapterId { get; set; }

		public int SaveSlot { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 050013 エピソード開始（セーブが無ければチャプター1で作成）、次のチャプターのスケジュール
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050013"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterId.ToString()));
				dic1.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveSlot.ToString()));
				param.Add(new MessagePackObject(dic1));

				// 080001 ローカル課金マスター
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("080001"));
				dic2.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic2.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				dic2.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterId.ToString()));
				param.Add(new MessagePackObject(dic2));

				// 050001 ユーザー情報
				var dic3 = new MessagePackObjectDictionary();
				dic3.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic3));

				// 050005 エピソードのセーブデータ
				var dic4 = new MessagePackObjectDictionary();
				dic4.Add(new MessagePackObject("id"), new MessagePackObject("050005"));
				dic4.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				dic4.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
				param.Add(new MessagePackObject(dic4));

				// 050014 ドラマセーブデータ
				var dic5 = new MessagePackObjectDictionary();
				dic5.Add(new MessagePackObject("id"), new MessagePackObject("050014"));
				dic5.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
				param.Add(new MessagePackObject(dic5));

				return param;
			}
		}
	}
}
