/*
 * Packs one 080001 map with type, drama, episode and chapter ids, each converted to a decimal
 * string.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class LocalProductsRequest : ApiRequest
	{
		public LocalProductsRequest(){}

		public int TypeID { get; set; }

		public int DramaID { get; set; }

		public int UserID { get; set; }

		public int EpisodeID { get; set; }

		public int ChapterID { get; set; }
		
		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// ローカル課金マスター
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("080001"));
				// Each int goes as a string, so a property left unset is sent as "0" rather than
				// omitted.
				dic1.Add(new MessagePackObject("type_id"), new MessagePackObject(TypeID.ToString()));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaID.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeID.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterID.ToString()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
