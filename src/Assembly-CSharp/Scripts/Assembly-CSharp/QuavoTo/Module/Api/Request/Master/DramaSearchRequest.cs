using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class DramaSearchRequest : ApiRequest
	{
		public DramaSearchRequest(){}

		public string keyword { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 020005 ドラマ検索
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("020005"));
				dic1.Add(new MessagePackObject("keyword"), new MessagePackObject(keyword ?? string.Empty));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
