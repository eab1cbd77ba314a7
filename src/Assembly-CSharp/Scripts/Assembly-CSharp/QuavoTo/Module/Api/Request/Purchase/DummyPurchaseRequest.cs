using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class DummyPurchaseRequest : ApiRequest
	{
		public DummyPurchaseRequest(){}

		public int ShopProductId { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 060003 商品購入(ダミー)
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("060003"));
				dic1.Add(new MessagePackObject("shop_product_id"), new MessagePackObject(ShopProductId.ToString()));
				param.Add(new MessagePackObject(dic1));

				// load
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic2));

				return param;
			}
		}
	}
}
