/*
 * Packs a single map with the fixed id 070001 and app_type_id from DeviceUtil.GetAppType;
 * LoginRequest includes the identical entry in its batch.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class LanguageListRequest : ApiRequest
	{
		public LanguageListRequest(){}

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();
			
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("070001"));
				dic1.Add(new MessagePackObject("app_type_id"), new MessagePackObject(DeviceUtil.GetAppType()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}

}
