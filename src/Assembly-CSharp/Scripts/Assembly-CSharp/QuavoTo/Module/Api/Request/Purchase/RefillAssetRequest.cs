/*
 * Packs two entries carrying only ids, 050011 then the 050001 entry marked load, so the list is
 * the same on every read.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class RefillAssetRequest : ApiRequest
	{
		public RefillAssetRequest(){}

		public int AssetID { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// リフィル
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050011"));
				param.Add(new MessagePackObject(dic1));

				// load
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic2));

				return param;
			}
		}
	}
}
