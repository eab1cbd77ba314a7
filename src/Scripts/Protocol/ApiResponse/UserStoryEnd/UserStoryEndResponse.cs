/*
 * Hands the 050017 entry of a story end reply to UserDataManager.ResponseEpisodeBonus and ignores
 * every other key. Nothing is returned, so results reach callers only through UserDataManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class UserStoryEndResponse : ApiResponse {
		public UserStoryEndResponse() { }
		public static void Unpack(MessagePackObject obj) {
      MessagePackObjectDictionary dic = obj.AsDictionary();
      foreach(KeyValuePair<MessagePackObject,MessagePackObject> pair in dic){
        var unpackKey = pair.Key.AsString();
        var unpackValue = pair.Value;

        //メダルの報酬
        if(string.Equals("050017",unpackKey)){
          UserDataManager.Instance.ResponseEpisodeBonus(unpackValue);
        }
      }
    }
	}

}
