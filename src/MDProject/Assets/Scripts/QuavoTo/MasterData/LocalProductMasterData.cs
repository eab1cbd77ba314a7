using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// ストーリー内の単品商品（080001 の要素、位置指定の配列）:
	/// [0 id, 1 drama_id, 2 episode_id, 3 chapter_id, 4 key, 5 title, 6 price (ルビー), 7 type_id, 8 所持数]。
	/// 所持数 [8] は LocalProductsResponse が別に読む。
	/// </summary>
	public class LocalProductMasterData
	{
		public int ID;
		public int DramaId;
		public int EpisodeId;
		public int ChapterId;
		public string Key;

		public LocalProductMasterData()
		{
		}

		public static LocalProductMasterData Unpack(MessagePackObject obj)
		{
			IList<MessagePackObject> array = obj.AsList();

			var md = new LocalProductMasterData();
			md.ID = array[0].AsInt32();
			md.DramaId = array[1].AsInt32();
			md.EpisodeId = array[2].AsInt32();
			md.ChapterId = array[3].AsInt32();
			md.Key = array[4].AsString();

			return md;
		}
	}
}
