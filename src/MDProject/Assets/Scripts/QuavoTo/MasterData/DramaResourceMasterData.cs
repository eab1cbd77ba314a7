/*
 * Reads one resource entry from a MessagePack map by matching "hash", "url" and "encryption_key"
 * in a switch. Other keys are ignored, any of the three that is absent stays null, and a repeated
 * key keeps its last value.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// アセットのリソース情報（020002 の要素）。{"hash":s, "url":s, "encryption_key":s}
	/// </summary>
	public class DramaResourceMasterData
	{
		public string Hash;
		public string Url;
		public string EncryptionKey;

		public DramaResourceMasterData()
		{
		}

		public static DramaResourceMasterData Unpack(MessagePackObject obj)
		{
			var md = new DramaResourceMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					case "hash": md.Hash = val.AsString(); break;
					case "url": md.Url = val.AsString(); break;
					case "encryption_key": md.EncryptionKey = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
