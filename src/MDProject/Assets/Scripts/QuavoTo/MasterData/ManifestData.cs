/*
 * Turns manifest data from MessagePack into a list of ManifestData. Unpack accepts either a single
 * map, which gives a one-item list, or an array of maps, which gives one item per element in
 * order. Any other value gives an empty list. UnpackOne copies the known keys of one map into the
 * fields.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// マニフェスト情報（DramaMasterData の manifest_list、020007 書庫取得）。
	/// [{"drama_id":i, "serial":i, "hash":s, "url":s, "encryption_key":s}]
	/// </summary>
	public class ManifestData
	{
		public int drama_id;
		public int serial;
		public string hash;
		public string url;
		public string encryption_key;

		public ManifestData()
		{
		}

		// リスト（または1件のマップ）からマニフェスト一覧を作る
		public static List<ManifestData> Unpack(MessagePackObject obj)
		{
			var list = new List<ManifestData>();
			// A lone map is accepted as well as an array, so a single manifest sent without a
			// surrounding list is still read.
			if (obj.IsDictionary)
			{
				list.Add(UnpackOne(obj));
			}
			else if (obj.IsList)
			{
				foreach (MessagePackObject item in obj.AsList())
				{
					list.Add(UnpackOne(item));
				}
			}
			return list;
		}

		private static ManifestData UnpackOne(MessagePackObject obj)
		{
			var md = new ManifestData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				// Unknown keys are ignored. An absent "serial" leaves 0, so such an entry is the
				// one that DramaMasterData.GetManifestData(0) would match.
				switch (key)
				{
					case "drama_id": md.drama_id = val.AsInt32(); break;
					case "serial": md.serial = val.AsInt32(); break;
					case "hash": md.hash = val.AsString(); break;
					case "url": md.url = val.AsString(); break;
					case "encryption_key": md.encryption_key = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
