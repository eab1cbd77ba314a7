/*
 * Extracts the strings in the 060006 entry of an Android purchase reply and returns them in list
 * order. If that key is absent the result is an empty list, not null. Every element must be a
 * msgpack string.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo {
	public class AndroidPurchaseResponse : ApiResponse {
		public AndroidPurchaseResponse() { }
		public static List<string> Unpack(MessagePackObject obj) {
			List<string> jsons = new List<string>();
			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 060006 商品購入(Android)
				if (string.Equals("060006", unpackKey)) {
					foreach (MessagePackObject product in unpackValue.AsList()) {
						string json = product.AsString();
						jsons.Add(json);
					}
				}
			}
			return jsons;
		}
	}
}
