/*
 * Packs a completed Unity IAP Product as a 060006 receipt entry followed by the 050001 entry
 * marked load; PurchaseIOSRequest differs only in its id.
 */
using System.Collections.Generic;

using MsgPack;

using UnityEngine.Purchasing;

namespace QuavoTo
{
	public class PurchaseAndroidRequest : ApiRequest
	{
		// コンストラクタ
		public PurchaseAndroidRequest(){}

		public Product product { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// Android課金処理(Google)
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("060006"));
				// product must be set before packing; receipt and the currency code go as strings,
				// and localizedPrice, a decimal, is formatted with the current culture, so 1.99
				// can appear as "1,99".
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
