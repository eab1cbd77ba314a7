/*
 * Packs one 020001 map carrying drama_id as a decimal string; LoginRequest sends the same id with
 * package_name instead of a drama id.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class ProductPageRequest : ApiRequest
	{
		public ProductPageRequest(){}
		
		public int drama_id { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("020001"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
