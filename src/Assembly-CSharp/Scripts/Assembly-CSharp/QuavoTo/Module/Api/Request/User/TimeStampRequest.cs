/*
 * Packs one 050010 map of four flags; unlike the other requests these go as MessagePack booleans,
 * not strings.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class TimeStampRequest : ApiRequest
	{
		public TimeStampRequest(){}

		public bool LastLogin { get; set; }
		public bool LastTicketConsumed { get; set; }
		public bool LastLocalPurchase { get; set; }
		public bool LastRemotePurchase { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 最終ログイン・最終課金振り替え日時を更新
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050010"));
				// Each bool defaults to false, so only the properties set to true before packing
				// arrive as true, e.g. setting LastLogin alone gives true, false, false, false.
				dic1.Add(new MessagePackObject("last_login"), new MessagePackObject(LastLogin));
				dic1.Add(new MessagePackObject("last_ticket_consumed"), new MessagePackObject(LastTicketConsumed));
				dic1.Add(new MessagePackObject("last_local_purchase"), new MessagePackObject(LastLocalPurchase));
				dic1.Add(new MessagePackObject("last_remote_purchase"), new MessagePackObject(LastRemotePurchase));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
