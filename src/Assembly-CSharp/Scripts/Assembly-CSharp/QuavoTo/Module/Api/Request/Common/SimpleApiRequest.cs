/*
 * Packs one MessagePack map per id in ApiIdList, each holding only an id key, so several
 * parameterless calls can go in one list in the same order as the list.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class SimpleApiRequest : ApiRequest
	{
		public SimpleApiRequest(){}

		public List<string> ApiIdList { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// A null ApiIdList throws here; an empty one yields an empty list.
				foreach(string apiId in ApiIdList)
				{
					var dic = new MessagePackObjectDictionary();
					dic.Add(new MessagePackObject("id"), new MessagePackObject(apiId));
					param.Add(new MessagePackObject(dic));
				}
				return param;
			}
		}
	}
}
