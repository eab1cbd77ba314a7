// Stand-in for the game's API server: the MessagePack byte work, on MessagePack's low-level reader and writer.
// Values are plain objects: null, bool, long, double, string, List<object>, Dictionary<string, object>.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MessagePack;

namespace ApiServer
{
    public static class MsgPackIO
    {
        public static object Read(byte[] bytes)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(bytes));
            return Read(ref reader);
        }

        static object Read(ref MessagePackReader r)
        {
            switch (r.NextMessagePackType)
            {
                case MessagePackType.Nil: r.ReadNil(); return null;
                case MessagePackType.Boolean: return r.ReadBoolean();
                case MessagePackType.Integer: return r.ReadInt64();
                case MessagePackType.Float: return r.ReadDouble();
                case MessagePackType.String: return r.ReadString();
                case MessagePackType.Binary: { var b = r.ReadBytes(); return b.HasValue ? Encoding.UTF8.GetString(b.Value.ToArray()) : null; }
                case MessagePackType.Array:
                {
                    int n = r.ReadArrayHeader();
                    var list = new List<object>(n);
                    for (int i = 0; i < n; i++) list.Add(Read(ref r));
                    return list;
                }
                case MessagePackType.Map:
                {
                    int n = r.ReadMapHeader();
                    var map = new Dictionary<string, object>(n);
                    for (int i = 0; i < n; i++)
                    {
                        var key = Convert.ToString(Read(ref r), CultureInfo.InvariantCulture) ?? "";
                        map[key] = Read(ref r);
                    }
                    return map;
                }
                default: r.Skip(); return null;
            }
        }

        public static byte[] Write(object value)
        {
            var buffer = new ArrayBufferWriter<byte>();
            var writer = new MessagePackWriter(buffer);
            Write(ref writer, value);
            writer.Flush();
            return buffer.WrittenSpan.ToArray();
        }

        static void Write(ref MessagePackWriter w, object o)
        {
            switch (o)
            {
                case null: w.WriteNil(); break;
                case bool b: w.Write(b); break;
                case int i: w.Write(i); break;
                case long l: w.Write(l); break;
                case double d: w.Write(d); break;
                case string s: w.Write(s); break;
                case IDictionary<string, object> map:
                    w.WriteMapHeader(map.Count);
                    foreach (var kv in map) { w.Write(kv.Key); Write(ref w, kv.Value); }
                    break;
                case IList list:
                    w.WriteArrayHeader(list.Count);
                    foreach (var item in list) Write(ref w, item);
                    break;
                default: throw new ArgumentException("cannot pack " + o.GetType());
            }
        }
    }
}
