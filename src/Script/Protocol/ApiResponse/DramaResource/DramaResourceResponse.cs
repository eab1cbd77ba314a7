/*
 * Unpacks the 020002 entry of a resource reply into a list of DramaResourceMasterData, one per
 * element and in the same order. If that key is missing, resources stays null rather than becoming
 * an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class DramaResourceResponse : ApiResponse {
		public DramaResourceResponse() { }
		public List<DramaResourceMasterData> resources { get; set; }

		public static DramaResourceResponse Unpack(MessagePackObject obj) {
			DramaResourceResponse response = new DramaResourceResponse();

			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 対象のリソースを取得
				if (string.Equals("020002", unpackKey)) {
					// A fresh list is made here, so it holds only this reply's elements.
					response.resources = new List<DramaResourceMasterData>();
					foreach (MessagePackObject value in unpackValue.AsList()) {
						response.resources.Add(DramaResourceMasterData.Unpack(value));
					}
				}
			}

			return response;
		}

	}
}
