using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// API リクエストの基底。packed は呼び出しマップ（"id" と引数）のバッチで、毎回新しい変更可能なリストを返す
	/// （ApiManager.SendRequest が 011002 を追加するため）。
	/// </summary>
	public abstract class ApiRequest
	{
		public abstract IList<MessagePackObject> packed { get; }
	}
}
