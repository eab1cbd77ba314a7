/*
 * Reads one shop product from a MessagePack map into public fields through a switch on the key,
 * ignoring unknown keys. Price is kept as a string, Num, Bonus and AssetGroupId are integers, and
 * "deal_flg" is read with AsBoolean. AssetGroupType names two group values, but AssetGroupId holds
 * whatever integer the map carries.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// ショップ商品（060001 の要素）。
	/// {"shop_product_id":i, "sku":s, "title":s, "description":s, "price":s, "num":i, "bonus":i, "asset_group_id":i, "deal_flg":b}
	/// </summary>
	public class ShopProductMasterData
	{
		// アセット種別（asset_group_id）
		public enum AssetGroupType
		{
			Ruby = 2,
			Ticket = 3,
		}

		public int ShopProductId;
		public string Sku;
		public string Title;
		public string Description;
		/// <summary>
		/// Stored as text exactly as received, so nothing here converts or sums prices.
		/// </summary>
		public string Price;
		public int Num;
		public int Bonus;
		public int AssetGroupId;
		public bool DealFlg;

		public ShopProductMasterData()
		{
		}

		public static ShopProductMasterData Unpack(MessagePackObject obj)
		{
			var md = new ShopProductMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					case "shop_product_id": md.ShopProductId = val.AsInt32(); break;
					case "sku": md.Sku = val.AsString(); break;
					case "title": md.Title = val.AsString(); break;
					case "description": md.Description = val.AsString(); break;
					case "price": md.Price = val.AsString(); break;
					case "num": md.Num = val.AsInt32(); break;
					case "bonus": md.Bonus = val.AsInt32(); break;
					case "asset_group_id": md.AssetGroupId = val.AsInt32(); break;
					// A missing "deal_flg" leaves DealFlg false, the same as an explicit false.
					case "deal_flg": md.DealFlg = val.AsBoolean(); break;
				}
			}

			return md;
		}
	}
}
