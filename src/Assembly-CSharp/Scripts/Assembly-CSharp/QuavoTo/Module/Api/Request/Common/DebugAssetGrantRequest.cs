using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class DebugAssetGrantRequest : ApiRequest
	{
		public DebugAssetGrantRequest(){}

		public int asset_id { get; set; }
		public int asset_num { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 012003 デバッグ：アセット付与
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("012003"));
				dic1.Add(new MessagePackObject("asset_id"), new MessagePackObject(asset_id.ToString()));
				dic1.Add(new MessagePackObject("asset_num"), new MessagePackObject(asset_num.ToString()));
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
