/*
 * Walks the story reset reply as a map with string keys, which fails if the reply has another
 * shape. It returns nothing and updates no manager.
 */
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStoryResetResponse : ApiResponse {
		public UserStoryResetResponse() { }
		public static void Unpack(MessagePackObject obj) {
			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;
			}
		}

	}
}
