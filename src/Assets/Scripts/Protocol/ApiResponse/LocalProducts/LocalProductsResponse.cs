/*
 * Reads the 080001 list of local products. For each raw entry it stores the unpacked master in
 * MasterDataManager and the Int32 at index 8 of that same entry in UserDataManager, both keyed by
 * the master's ID, so a repeated ID overwrites the earlier values.
 */
using System.Linq;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class LocalProductsResponse : ApiResponse {
		public LocalProductsResponse() { }
		public static void Unpack(MessagePackObject obj) {
			var info = obj.AsDictionary().FirstOrDefault(D=>D.Key == "080001".ToString());
			var list = info.Value.AsList();

			list.ToList().ForEach(ob=> {
				var master = LocalProductMasterData.Unpack(ob);
				var num = ob.AsList()[8].AsInt32();
				UserDataManager.Instance.LocalProducts[master.ID] = num;
				MasterDataManager.Instance.LocalProducts[master.ID] = master;
			} 
			);
		}
	}
}
