/*
 * Packs the two id-only entries 060001 and 060002 in that order; LoginRequest appends the same
 * pair at the end of its batch, and SimpleApiRequest given those two ids produces an equal list.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class ShopProductRequest : ApiRequest
	{
		// コンストラクタ
		public ShopProductRequest(){}
		
		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("060001"));
				param.Add(new MessagePackObject(dic1));

				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("060002"));
				param.Add(new MessagePackObject(dic2));

				return param;
			}
		}
	}
}
