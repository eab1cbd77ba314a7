/*
 * Forwards the 050001 user status entry of a reply to UserDataManager.ResponseUserStatusRequest,
 * the same handler the login reply uses for that key. All other keys are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStatusResponse : ApiResponse {
		public UserStatusResponse() { }
		public static void Unpack(MessagePackObject obj) {
			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// ユーザーステータス
				if (string.Equals("050001", unpackKey)) {
					UserDataManager.Instance.ResponseUserStatusRequest(unpackValue);
				}
			}
		}

	}
}
