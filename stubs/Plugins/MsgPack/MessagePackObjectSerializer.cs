// Replaces MsgPack-CLI's packing and unpacking of MessagePackObject, over the MessagePack package's reader and writer.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using MessagePack;

namespace MsgPack
{
	public static class MessagePackObjectSerializer
	{
		public static byte[] Pack(MessagePackObject obj)
		{
			var buffer = new ArrayBufferWriter<byte>();
			var writer = new MessagePackWriter(buffer);
			Write(ref writer, obj);
			writer.Flush();
			return buffer.WrittenSpan.ToArray();
		}

		// Throws InvalidDataException on bytes that are not one whole MessagePack value.
		public static MessagePackObject Unpack(byte[] data)
		{
			try
			{
				var reader = new MessagePackReader(data);
				var obj = Read(ref reader);
				if (!reader.End) throw new InvalidDataException("Trailing bytes after the MessagePack value.");
				return obj;
			}
			catch (Exception e) when (!(e is InvalidDataException))
			{
				throw new InvalidDataException("Not valid MessagePack data: " + e.Message, e);
			}
		}

		static void Write(ref MessagePackWriter w, MessagePackObject obj)
		{
			switch (obj.Value)
			{
				case null: w.WriteNil(); break;
				case bool b: w.Write(b); break;
				case long l: w.Write(l); break;
				case ulong u: w.Write(u); break;
				case double d: w.Write(d); break;
				case float f: w.Write(f); break;
				case string s: w.Write(s); break;
				case byte[] bytes: w.Write(bytes); break;
				case MessagePackObjectDictionary map:
					w.WriteMapHeader(map.Count);
					foreach (var pair in map) { Write(ref w, pair.Key); Write(ref w, pair.Value); }
					break;
				case IList<MessagePackObject> list:
					w.WriteArrayHeader(list.Count);
					foreach (var item in list) Write(ref w, item);
					break;
			}
		}

		static MessagePackObject Read(ref MessagePackReader r)
		{
			switch (r.NextMessagePackType)
			{
				case MessagePackType.Nil: r.ReadNil(); return MessagePackObject.Nil;
				case MessagePackType.Boolean: return r.ReadBoolean();
				case MessagePackType.Integer:
					return r.NextCode == MessagePackCode.UInt64 ? new MessagePackObject(r.ReadUInt64()) : new MessagePackObject(r.ReadInt64());
				case MessagePackType.Float:
					return r.NextCode == MessagePackCode.Float32 ? new MessagePackObject(r.ReadSingle()) : new MessagePackObject(r.ReadDouble());
				case MessagePackType.String: return r.ReadString();
				case MessagePackType.Binary: return r.ReadBytes()?.ToArray();
				case MessagePackType.Array:
				{
					int n = r.ReadArrayHeader();
					var list = new List<MessagePackObject>(n);
					for (int i = 0; i < n; i++) list.Add(Read(ref r));
					return new MessagePackObject(list);
				}
				case MessagePackType.Map:
				{
					int n = r.ReadMapHeader();
					var map = new MessagePackObjectDictionary(n);
					for (int i = 0; i < n; i++) { var key = Read(ref r); map[key] = Read(ref r); }
					return new MessagePackObject(map);
				}
				case MessagePackType.Extension:
					// Extension values come back as bare byte arrays with their type code dropped;
					// MsgPack-CLI unpacks them as a MessagePackExtendedTypeObject that keeps the
					// code, and packing here writes such arrays back as binary, not as an
					// extension.
					return r.ReadExtensionFormat().Data.ToArray();
				default:
					throw new InvalidDataException("Unknown MessagePack code " + r.NextCode);
			}
		}
	}
}
