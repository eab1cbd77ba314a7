using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class ArchivedManifestRequest : ApiRequest
	{
		public ArchivedManifestRequest(){}

		public int drama_id { get; set; }
		public int serial { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 020007 書庫取得
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("020007"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
				dic1.Add(new MessagePackObject("serial"), new MessagePackObject(serial.ToString()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
