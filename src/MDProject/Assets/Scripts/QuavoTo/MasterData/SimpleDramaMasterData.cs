/*
 * Reads a search-result drama from a MessagePack map: its id, title, description and thumbnail
 * map. It reuses DramaMasterData.UnpackUrls and DramaMasterData.GetUrl, so a thumbnail type that
 * is not in the map gives an empty string. The "package_name" key is not in its switch and is
 * skipped.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// 検索結果のドラマ（020005 の [0] の要素）。
	/// {"drama_id":i, "package_name":s, "title":s, "description":s, "thumbnail_urls":{"<type>":url}}
	/// </summary>
	public class SimpleDramaMasterData
	{
		public int DramaId;
		public string Title;
		public string Description;

		private Dictionary<int, string> thumbnailUrls = new Dictionary<int, string>();

		public SimpleDramaMasterData()
		{
		}

		public string GetUrl(int type)
		{
			return DramaMasterData.GetUrl(thumbnailUrls, type);
		}

		public static SimpleDramaMasterData Unpack(MessagePackObject obj)
		{
			var md = new SimpleDramaMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				// Unknown keys are ignored, and missing ones leave 0 or null.
				switch (key)
				{
					case "drama_id": md.DramaId = val.AsInt32(); break;
					case "title": md.Title = val.AsString(); break;
					case "description": md.Description = val.AsString(); break;
					case "thumbnail_urls": md.thumbnailUrls = DramaMasterData.UnpackUrls(val); break;
				}
			}

			return md;
		}
	}
}
