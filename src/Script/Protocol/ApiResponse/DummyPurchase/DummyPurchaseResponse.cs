/*
 * Reads the dummy purchase reply as a map with string keys and returns a new
 * DummyPurchaseResponse. That response carries no fields, whatever entries the map holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class DummyPurchaseResponse : ApiResponse {
		public DummyPurchaseResponse() { }

		public static DummyPurchaseResponse Unpack(MessagePackObject obj) {
			DummyPurchaseResponse response = new DummyPurchaseResponse();

			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 060003 商品購入(ダミー)
				if (string.Equals("060003", unpackKey)) {
				}

			}

			return response;
		}

	}
}
