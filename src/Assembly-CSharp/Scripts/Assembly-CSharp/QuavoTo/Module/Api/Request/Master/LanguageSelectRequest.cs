/*
 * Packs the language selection 050007, the 050001 entry marked load, and the same 070002 entry
 * that I18nMasterRequest builds. The check on the local copy runs inside the packed getter, so
 * every read of packed calls LoadLocalI18n again.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class LanguageSelectRequest : ApiRequest
	{
		public LanguageSelectRequest(){}

		public int language_id { get; set; }
		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// 多言語選択
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("050007"));
				dic1.Add(new MessagePackObject("language_id"), new MessagePackObject(language_id.ToString()));
				param.Add(new MessagePackObject(dic1));

				// load
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic2));

				// A true result drops the third entry, so for a language_id that loads locally the
				// list has two entries, otherwise three.
				if(!SingletonMonoBehaviour<MasterDataManager>.Instance.LoadLocalI18n(language_id))
				{
					// 多言語マスター
					var dic3 = new MessagePackObjectDictionary();
					dic3.Add(new MessagePackObject("id"), new MessagePackObject("070002"));
					dic3.Add(new MessagePackObject("language_id"), new MessagePackObject(language_id.ToString()));
					param.Add(new MessagePackObject(dic3));
				}

				return param;
			}
		}
	}

}
