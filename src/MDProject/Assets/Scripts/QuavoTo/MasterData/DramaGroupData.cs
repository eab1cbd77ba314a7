/*
 * Builds a DramaGroupData from one MessagePack map. Unpack keeps "name" as a string and turns each
 * entry of "banner_list" into a string-to-int dictionary that it appends to BannerList. Keys it
 * does not know are skipped, so a map without either key leaves Name null and BannerList empty.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// TOP のドラマグループ（020004 の drama_group の要素）。
	/// {"name":s (i18n キー、"QUAVOTO_TITLE" はマイドラマ), "banner_list":[{"drama_id":i, "episode_id":i, "thumbnail_type_id":i}]}
	/// </summary>
	public class DramaGroupData
	{
		public string Name;
		public List<Dictionary<string, int>> BannerList = new List<Dictionary<string, int>>();

		public DramaGroupData()
		{
		}

		public static DramaGroupData Unpack(MessagePackObject obj)
		{
			var md = new DramaGroupData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				if (string.Equals("name", key))
				{
					md.Name = val.AsString();
				}
				else if (string.Equals("banner_list", key))
				{
					foreach (MessagePackObject banner in val.AsList())
					{
						var dict = new Dictionary<string, int>();
						foreach (KeyValuePair<MessagePackObject, MessagePackObject> item in banner.AsDictionary())
						{
							// Every banner value is read with AsInt32. Because the indexer is used
							// rather than Add, a key repeated within one banner keeps its last
							// value instead of throwing.
							dict[item.Key.AsString()] = item.Value.AsInt32();
						}
						md.BannerList.Add(dict);
					}
				}
			}

			return md;
		}
	}
}
