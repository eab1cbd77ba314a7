/*
 * Empty base type shared by the reply classes; the parsing lives in each subclass's static Unpack.
 */
using UnityEngine;
using MsgPack;

namespace QuavoTo {
	public class ApiResponse {
		public ApiResponse() { }
	}
}
