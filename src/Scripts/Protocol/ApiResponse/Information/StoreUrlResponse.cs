/*
 * Pulls the store URL from a reply. url starts as an empty string and is set from the "url" field
 * of the 010003 map, so callers get an empty string rather than null when either the entry or the
 * field is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class StoreUrlResponse : ApiResponse {
		public StoreUrlResponse() { }
        public string url;

		public static StoreUrlResponse Unpack(MessagePackObject obj) {
			StoreUrlResponse response = new StoreUrlResponse();

			MessagePackObjectDictionary dic = obj.AsDictionary();
			response.url = string.Empty;
			Debug.Log("<color=orange>Received shop keys: " + string.Join(",", dic.Select(k => k.Key.ToString()).ToArray()) + "</color>");

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();

				// ストアURL
				if (string.Equals("010003", unpackKey)) {
                    foreach(KeyValuePair<MessagePackObject, MessagePackObject> pair2 in pair.Value.AsDictionary()){
                        // Keys are compared as MessagePackObject values, so only a string key
                        // spelled exactly url matches.
                        if (object.Equals(new MessagePackObject("url"), pair2.Key)){
                            response.url = pair2.Value.AsString();
                        }
                    }
				}
			}

			return response;
		}
	}
}
