/*
 * Reads one episode record from a MessagePack map into its ids, chapter number, texts and
 * thumbnail map. Parsing the thumbnail map and looking up a type are handed to
 * DramaMasterData.UnpackUrls and DramaMasterData.GetUrl. As a result, the rules for type keys and
 * the empty-string fallback are the same as for dramas.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// エピソードマスター（DramaMasterData の episode_list の要素）。
	/// {"episode_id":i, "drama_id":i, "episode_type_id":i, "chapter_num":i, "title":s, "description":s, "thumbnail_urls":{"<type>":url}}
	/// </summary>
	public class EpisodeMasterData
	{
		public int EpisodeId { get; set; }
		public int DramaId { get; set; }
		public int EpisodeTypeId { get; set; }
		public int ChapterNum { get; set; }
		public string title;
		public string description;

		/// <summary>
		/// Starts empty, so GetUrl returns "" for every type when the map had no "thumbnail_urls".
		/// </summary>
		private Dictionary<int, string> thumbnailUrls = new Dictionary<int, string>();

		public EpisodeMasterData()
		{
		}

		// サムネイルURL（種別ごと）、無ければ空文字
		public string GetUrl(int type)
		{
			return DramaMasterData.GetUrl(thumbnailUrls, type);
		}

		public static EpisodeMasterData Unpack(MessagePackObject obj)
		{
			var md = new EpisodeMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				// Missing integer keys leave 0 and missing string keys leave null. Unknown keys
				// are skipped, so a caller cannot tell a zero id from an absent one.
				switch (key)
				{
					case "episode_id": md.EpisodeId = val.AsInt32(); break;
					case "drama_id": md.DramaId = val.AsInt32(); break;
					case "episode_type_id": md.EpisodeTypeId = val.AsInt32(); break;
					case "chapter_num": md.ChapterNum = val.AsInt32(); break;
					case "title": md.title = val.AsString(); break;
					case "description": md.description = val.AsString(); break;
					case "thumbnail_urls": md.thumbnailUrls = DramaMasterData.UnpackUrls(val); break;
				}
			}

			return md;
		}
	}
}
