/*
 * Holds one exchange offer read from a MessagePack map. Unpack copies the six known keys into
 * public fields through a switch and skips every other key. The nested Type enum only names group
 * values: Unpack stores the raw integers, so a group id that has no enum member is kept as it is.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// 交換商品（060002 の要素）: exchange_asset_num 個の exchange_asset_group_id を払って asset_num 個の asset_group_id を得る。
	/// {"asset_id":i, "asset_num":i, "asset_group_id":i, "exchange_asset_group_id":i, "exchange_asset_num":i, "description":s}
	/// </summary>
	public class ExchangeProductMasterData
	{
		// アセット種別（asset_group_id、2 ルビー、3 チケット、4 ポイント）
		public enum Type
		{
			Ruby = 2,
			Ticket = 3,
			Coin = 4,
		}

		public int AssetId;
		public int AssetNum;
		public int AssetGroupId;
		/// <summary>
		/// The ExchangeAssetGroupId and ExchangeAssetNum pair describes what is paid, and the
		/// AssetGroupId and AssetNum pair describes what is received. Mixing up the two pairs swaps
		/// the cost and the reward.
		/// </summary>
		public int ExchangeAssetGroupId;
		public int ExchangeAssetNum;
		public string Description;

		public ExchangeProductMasterData()
		{
		}

		public static ExchangeProductMasterData Unpack(MessagePackObject obj)
		{
			var md = new ExchangeProductMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					// Fields missing from the map keep 0 or null. For example, a map without
					// "exchange_asset_num" yields an offer whose cost count is 0.
					case "asset_id": md.AssetId = val.AsInt32(); break;
					case "asset_num": md.AssetNum = val.AsInt32(); break;
					case "asset_group_id": md.AssetGroupId = val.AsInt32(); break;
					case "exchange_asset_group_id": md.ExchangeAssetGroupId = val.AsInt32(); break;
					case "exchange_asset_num": md.ExchangeAssetNum = val.AsInt32(); break;
					case "description": md.Description = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
