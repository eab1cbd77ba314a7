/*
 * Builds a one-entry list whose map carries the fixed id 010003 and the package name from
 * DeviceUtil.GetPakcageName, read again on each access of packed.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class StoreUrlRequest : ApiRequest
	{
		public StoreUrlRequest(){}

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("010003"));
				dic1.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPakcageName()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}

	}

}
