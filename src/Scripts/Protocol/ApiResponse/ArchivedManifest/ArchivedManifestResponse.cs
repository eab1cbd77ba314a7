/*
 * Attaches archive manifests from the 020007 entry to drama masters already held by
 * MasterDataManager. A manifest whose drama_id has no master is dropped. Because entries are
 * appended, unpacking the same reply twice lists each manifest twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class ArchivedManifestResponse : ApiResponse {
		public ArchivedManifestResponse() { }
		public static void Unpack(MessagePackObject obj) {
			MessagePackObjectDictionary dic = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in dic) {
				string unpackKey = pair.Key.AsString();
				MessagePackObject unpackValue = pair.Value;
				// 020007 書庫取得
				if (string.Equals("020007", unpackKey)) {
					List<ManifestData> manifests = ManifestData.Unpack(unpackValue);
					foreach (ManifestData manifest in manifests) {
						DramaMasterData master = MasterDataManager.Instance.GetDramaMasterData(manifest.drama_id);
						if (master != null) {
							master.ManifestList.Add(manifest);
						}
					}
				}
			}
		}
	}
}
