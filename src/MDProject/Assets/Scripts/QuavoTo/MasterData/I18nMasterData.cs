/*
 * Reads one translation pair from a MessagePack map: "i18n_key" and "i18n_value" are copied as
 * strings and anything else is ignored. Either field stays null when its key is absent, and a
 * repeated key keeps its last value.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// 翻訳テキスト（070002 の i18n の要素）。{"i18n_key":s, "i18n_value":s}
	/// </summary>
	public class I18nMasterData
	{
		public string I18nKey;
		public string I18nValue;

		public I18nMasterData()
		{
		}

		public static I18nMasterData Unpack(MessagePackObject obj)
		{
			var md = new I18nMasterData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					case "i18n_key": md.I18nKey = val.AsString(); break;
					case "i18n_value": md.I18nValue = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
