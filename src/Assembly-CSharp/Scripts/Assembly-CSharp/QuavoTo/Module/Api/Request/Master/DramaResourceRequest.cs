using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class DramaResourceRequest : ApiRequest
	{
		public DramaResourceRequest(){}

		public int drama_id { get; set; }
		public string package_name { get; set; }
		public List<string> hash_list { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 020002 ハッシュに対応するリソース情報
				var hashes = new List<MessagePackObject>();
				if (hash_list != null)
				{
					foreach (var hash in hash_list)
					{
						hashes.Add(new MessagePackObject(hash));
					}
				}

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("020002"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
				dic1.Add(new MessagePackObject("package_name"), new MessagePackObject(package_name ?? string.Empty));
				dic1.Add(new MessagePackObject("hash_list"), new MessagePackObject(hashes));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
