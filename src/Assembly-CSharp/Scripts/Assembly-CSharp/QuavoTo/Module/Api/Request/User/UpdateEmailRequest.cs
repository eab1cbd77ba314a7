/*
 * Packs the email entry 050012 followed by the 050001 entry marked load.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class UpdateEmailRequest : ApiRequest
	{
		// コンストラクタ
		public UpdateEmailRequest(){}

		public string email { get; set; }

		public override IList<MessagePackObject> packed
		{
			get
			{
				var param = new List<MessagePackObject>();

				// メールアドレス設定
				var dic1 = new MessagePackObjectDictionary();
				// The id value is a plain string that MessagePackObject's implicit conversion from
				// string turns into a string object, the same as the explicit constructor used
				// elsewhere.
				dic1.Add(new MessagePackObject("id"), "050012");
				dic1.Add(new MessagePackObject("email"), new MessagePackObject(email));
				param.Add(new MessagePackObject(dic1));

				// load
				var dic2 = new MessagePackObjectDictionary();
				dic2.Add(new MessagePackObject("id"), "050001");
				param.Add(new MessagePackObject(dic2));

				return param;
			}
		}
	}
}
