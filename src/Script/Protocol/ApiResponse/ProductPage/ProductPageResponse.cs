/*
 * Unpacks the 020001 entry of a product page reply into the DramaMasterData held in drama. Other
 * keys are ignored, and drama stays null when the entry is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class ProductPageResponse : ApiResponse {
		public ProductPageResponse() { }
		public DramaMasterData drama { get; set; }

		public static ProductPageResponse Unpack(MessagePackObject obj) {
			ProductPageResponse response = new ProductPageResponse();

			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// ドラママスター
				if(string.Equals("020001", unpackKey)) {
					response.drama = DramaMasterData.Unpack(unpackValue);
				}
			}

			return response;
		}
	}
}
