/*
 * Packs the login batch as eight ordered entries: 010001 with the platform account id, then
 * 020001, 050005 and 050014 each carrying the package name, the 050001 entry marked load, the
 * 070001 language list entry, and the id-only 060001 and 060002 pair. Account id, package name and
 * app type are read from LoginManager and DeviceUtil on every access of packed, so each read
 * rebuilds the list from current values.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class LoginRequest : ApiRequest
	{
		public LoginRequest(){}

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// ログイン
				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("010001"));
				dic1.Add(new MessagePackObject("account_id"), new MessagePackObject(LoginManager.GetPlatformAccountId()));
				param.Add(new MessagePackObject(dic1));

				// These three reuse ids that ProductPageRequest and UserDebugStoryOpenRequest send
				// with drama or episode ids, but here each carries only package_name.
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), new MessagePackObject("020001"));
				dic2.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPakcageName()));
				param.Add(new MessagePackObject(dic2));

				var dic3 = new MessagePackObjectDictionary();
				dic3.Add(new MessagePackObject("id"), new MessagePackObject("050005"));
				dic3.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPakcageName()));
				param.Add(new MessagePackObject(dic3));

				var dic4 = new MessagePackObjectDictionary();
				dic4.Add(new MessagePackObject("id"), new MessagePackObject("050014"));
				dic4.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPakcageName()));
				param.Add(new MessagePackObject(dic4));

				// load
				var dic5 = new MessagePackObjectDictionary();
				dic5.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
				param.Add(new MessagePackObject(dic5));

				// 多言語一覧
				var dic6 = new MessagePackObjectDictionary();
				// Identical to the single entry LanguageListRequest packs.
				dic6.Add(new MessagePackObject("id"), new MessagePackObject("070001"));
				dic6.Add(new MessagePackObject("app_type_id"), new MessagePackObject(DeviceUtil.GetAppType()));
				param.Add(new MessagePackObject(dic6));

				var dic7 = new MessagePackObjectDictionary();
				dic7.Add(new MessagePackObject("id"), new MessagePackObject("060001"));
				param.Add(new MessagePackObject(dic7));

				var dic8 = new MessagePackObjectDictionary();
				dic8.Add(new MessagePackObject("id"), new MessagePackObject("060002"));
				param.Add(new MessagePackObject(dic8));

				return param;
			}
		}
	}
}
