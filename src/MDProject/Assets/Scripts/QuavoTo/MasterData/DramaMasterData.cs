/*
 * Builds a drama record from a MessagePack map, including its episodes (through
 * EpisodeMasterData.Unpack) and its manifests (through ManifestData.Unpack). It also holds the
 * thumbnail helpers that EpisodeMasterData and SimpleDramaMasterData reuse: UnpackUrls turns the
 * thumbnail map into URLs keyed by type, and GetUrl looks one up with an empty string as the
 * fallback.
 */
using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// ドラママスター（020001, 020004 dmd_list）。
	/// {"drama_id":i, "package_name":s, "title":s, "description":s, "prologue_episode_id":i,
	///  "thumbnail_urls":{"<type>":url}, "episode_list":[EpisodeMasterData], "manifest_list":[ManifestData]}
	/// </summary>
	public class DramaMasterData
	{
		public int DramaId { get; set; }
		public string PackageName { get; set; }
		public int PrologueEpisodeId;
		public string title;
		public string description;
		public List<EpisodeMasterData> EpisodeList { get; set; } = new List<EpisodeMasterData>();
		public List<ManifestData> ManifestList = new List<ManifestData>();

		/// <summary>
		/// Keyed by thumbnail type. Unpack replaces it as a whole when "thumbnail_urls" is present,
		/// and the empty initial dictionary lets GetUrl answer "" when that key never arrives.
		/// </summary>
		private Dictionary<int, string> thumbnailUrls = new Dictionary<int, string>();

		public DramaMasterData()
		{
		}

		// サムネイルURL（種別ごと）、無ければ空文字
		public string GetUrl(int type)
		{
			return GetUrl(thumbnailUrls, type);
		}

		// シリアルに対応するマニフェスト、無ければ null（020007 で取得する）
		public ManifestData GetManifestData(int serial)
		{
			// This is a linear search. If several entries share a serial, the first one in
			// ManifestList wins, and no match gives null.
			return ManifestList.FirstOrDefault(m => m.serial == serial);
		}

		public static DramaMasterData Unpack(MessagePackObject obj)
		{
			var md = new DramaMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				// Unknown keys fall through the switch and are ignored. A repeated key overwrites
				// the earlier value, and a missing one leaves 0, null or the empty list.
				switch (key)
				{
					case "drama_id": md.DramaId = val.AsInt32(); break;
					case "package_name": md.PackageName = val.AsString(); break;
					case "title": md.title = val.AsString(); break;
					case "description": md.description = val.AsString(); break;
					case "prologue_episode_id": md.PrologueEpisodeId = val.AsInt32(); break;
					case "thumbnail_urls": md.thumbnailUrls = UnpackUrls(val); break;
					// The list is replaced, not appended to, so the initial empty list only
					// survives when "episode_list" is absent.
					case "episode_list": md.EpisodeList = val.AsList().Select(EpisodeMasterData.Unpack).ToList(); break;
					case "manifest_list": md.ManifestList = ManifestData.Unpack(val); break;
				}
			}

			return md;
		}

		// {"<thumbnail type>": url} → 種別 → URL
		internal static Dictionary<int, string> UnpackUrls(MessagePackObject obj)
		{
			var urls = new Dictionary<int, string>();
			// A value that is not a map gives an empty dictionary, so every later GetUrl returns
			// "".
			if (obj.IsDictionary)
			{
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
				{
					int type;
					// Keys are parsed from their text form. For example, a key "1" gives type 1,
					// while a key whose text is not an integer is dropped without a warning. A
					// type repeated after parsing keeps the last URL.
					if (int.TryParse(pair.Key.ToString(), out type))
					{
						urls[type] = pair.Value.AsString();
					}
				}
			}
			return urls;
		}

		internal static string GetUrl(Dictionary<int, string> urls, int type)
		{
			string url;
			// A null dictionary and a missing type both return string.Empty, so callers can test
			// the result with string.IsNullOrEmpty instead of checking for null.
			return urls != null && urls.TryGetValue(type, out url) ? url : string.Empty;
		}
	}
}
