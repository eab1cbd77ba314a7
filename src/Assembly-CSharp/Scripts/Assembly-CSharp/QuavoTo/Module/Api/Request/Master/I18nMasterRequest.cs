/*
 * Packs a single map with the fixed id 070002 and language_id as a decimal string, e.g. LangugeId
 * 2 gives "2"; LanguageSelectRequest sends this same entry when no local copy loads.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class I18nMasterRequest : ApiRequest
	{
		public I18nMasterRequest(){}
		
		public int LangugeId { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("070002"));
				dic1.Add(new MessagePackObject("language_id"), new MessagePackObject(LangugeId.ToString()));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
