// Replaces MsgPack-CLI's MessagePackObjectDictionary: a MessagePack map that keeps insertion order.
using System.Collections.Generic;

namespace MsgPack
{
	public class MessagePackObjectDictionary : OrderedDictionary<MessagePackObject, MessagePackObject>
	{
		public MessagePackObjectDictionary() { }
		public MessagePackObjectDictionary(int capacity) : base(capacity) { }
	}
}
