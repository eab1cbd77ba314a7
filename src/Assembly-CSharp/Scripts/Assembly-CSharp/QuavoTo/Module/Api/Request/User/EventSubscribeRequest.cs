using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class EventSubscribeRequest : ApiRequest
	{
		public EventSubscribeRequest(){}

		public string key { get; set; }
		public string token { get; set; }
		public bool remoteRegist { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 010002 通知配信希望イベント登録
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("010002"));
				dic1.Add(new MessagePackObject("key"), new MessagePackObject(key ?? string.Empty));
				dic1.Add(new MessagePackObject("token"), new MessagePackObject(token ?? string.Empty));
				dic1.Add(new MessagePackObject("remote_regist"), new MessagePackObject(remoteRegist));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
