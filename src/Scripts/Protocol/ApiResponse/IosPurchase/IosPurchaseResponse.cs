/*
 * Extracts the strings in the 060005 entry of an iOS purchase reply, keeping their list order. It
 * mirrors the Android parser except for the key, returns an empty list when the key is absent, and
 * requires every element to be a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class IosPurchaseResponse : ApiResponse {
		public IosPurchaseResponse() { }

		public static List<string> Unpack(MessagePackObject obj) {
			List<string> jsons = new List<string>();
			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 060005 商品購入(iOS)
				if (string.Equals("060005", unpackKey)) {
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
