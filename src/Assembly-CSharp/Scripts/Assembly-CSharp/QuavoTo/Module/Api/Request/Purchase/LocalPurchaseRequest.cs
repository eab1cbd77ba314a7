/*
 * Packs a local purchase as three entries in order: 080002 with the product and its location taken
 * from Data plus productNum, a second 080001 product lookup for the same drama and episode, and
 * the 050001 entry marked load. Data must be set before packed is read, since every field except
 * productNum comes from it, and a null Data throws here.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class LocalPurchaseRequest : ApiRequest
	{
		public LocalPurchaseRequest(){}

		public LocalProductMasterData Data { get; set; }
		public int productNum { get; set; }


		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 課金
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("080002"));
				// Only product_key is converted to a string; DramaId, EpisodeId, ChapterId and
				// productNum are packed as their own types, unlike the string ids in
				// LocalProductsRequest.
				dic1.Add(new MessagePackObject("product_key"), new MessagePackObject(Data.Key.ToString()));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(Data.DramaId));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(Data.EpisodeId));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(Data.ChapterId));
				dic1.Add(new MessagePackObject("product_num"), new MessagePackObject(productNum));
				param.Add(new MessagePackObject(dic1));

				// 課金額取り直し
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("080001"));
				dic2.Add(new MessagePackObject("episode_id"), new MessagePackObject(Data.EpisodeId));
				dic2.Add(new MessagePackObject("drama_id"), new MessagePackObject(Data.DramaId));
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
