/*
 * Builds a ShopProductResponse from the shop reply map. It logs the received keys, then matches
 * each entry by key; the 060001 and 060002 entries each become a list by running the matching
 * master data Unpack over every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class ShopProductResponse : ApiResponse {
		public ShopProductResponse() { }
		public Int32 status { get; set; }
		public List<ShopProductMasterData> ProductList { get; set; }
        public List<ExchangeProductMasterData> ExchangeProductList { get; set; }

		public static ShopProductResponse Unpack(MessagePackObject obj) {
			ShopProductResponse response = new ShopProductResponse();
			MessagePackObjectDictionary dic = obj.AsDictionary();
			Debug.Log("<color=orange>Received shop keys: " + string.Join(",", dic.Select(k => k.Key.ToString()).ToArray()) + "</color>");

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;

				// 商品マスター
				if (string.Equals("060001", unpackKey)) {
					// A missing key leaves its list null rather than empty, so callers see null
					// for that product category.
					response.ProductList = unpackValue.AsList().Select(ShopProductMasterData.Unpack).ToList();
				} else if (string.Equals("060002", unpackKey)) {
					response.ExchangeProductList = unpackValue.AsList().Select(ExchangeProductMasterData.Unpack).ToList();
				}
			}

			return response;
		}
	}
}
