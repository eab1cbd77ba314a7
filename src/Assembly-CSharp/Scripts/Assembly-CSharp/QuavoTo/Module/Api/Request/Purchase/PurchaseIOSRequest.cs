/*
 * Packs a completed Unity IAP Product as a 060005 receipt entry, then the 050001 entry marked
 * load, matching PurchaseAndroidRequest apart from the id.
 */
using System.Collections.Generic;

using MsgPack;

using UnityEngine.Purchasing;

namespace QuavoTo
{
	public class PurchaseIOSRequest : ApiRequest
	{
		// コンストラクタ
		public PurchaseIOSRequest(){}

		public Product product { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("060005"));
				// A null product throws on this line; the price string comes from decimal.ToString
				// under the current culture, not a fixed format.
				dic1.Add(new MessagePackObject("receipt"), new MessagePackObject(product.receipt));
				dic1.Add(new MessagePackObject("currency_code"), new MessagePackObject(product.metadata.isoCurrencyCode));
				dic1.Add(new MessagePackObject("localized_price"), new MessagePackObject(product.metadata.localizedPrice.ToString()));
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
