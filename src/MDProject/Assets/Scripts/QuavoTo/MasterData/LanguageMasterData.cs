/*
 * Reads one language entry from a MessagePack map into LanguageId, Title and Version through a
 * switch. Version stays a string, so any ordering of versions is up to callers. Unknown keys are
 * skipped, and missing ones leave 0 or null.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// 言語マスター（070001 の要素）。{"language_id":i, "title":s, "version":s}
	/// </summary>
	public class LanguageMasterData
	{
		public int LanguageId;
		public string Title;
		public string Version;

		public LanguageMasterData()
		{
		}

		public static LanguageMasterData Unpack(MessagePackObject obj)
		{
			var md = new LanguageMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					case "language_id": md.LanguageId = val.AsInt32(); break;
					case "title": md.Title = val.AsString(); break;
					case "version": md.Version = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
