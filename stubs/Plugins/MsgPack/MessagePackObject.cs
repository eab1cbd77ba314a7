// Replaces MsgPack-CLI's MessagePackObject: a MessagePack value (nil, bool, integer, float, raw, array, map).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MsgPack
{
	public readonly struct MessagePackObject : IEquatable<MessagePackObject>
	{
		// null = Nil; otherwise bool, long, ulong (> long.MaxValue only), double, float, string, byte[], IList<MessagePackObject> or MessagePackObjectDictionary.
		readonly object _value;

		public static readonly MessagePackObject Nil = default;

		public MessagePackObject(string value) { _value = value; }
		public MessagePackObject(byte[] value) { _value = value; }
		public MessagePackObject(bool value) { _value = value; }
		public MessagePackObject(int value) { _value = (long)value; }
		public MessagePackObject(long value) { _value = value; }
		/// <summary>
		/// This constructor is internal here, unlike MsgPack-CLI, which has a public ulong
		/// constructor. A value up to long.MaxValue is stored as a long, so it compares, hashes and
		/// converts like one; for example, 5UL equals new MessagePackObject(5L).
		/// </summary>
		internal MessagePackObject(ulong value) { _value = value <= long.MaxValue ? (object)(long)value : value; }
		public MessagePackObject(double value) { _value = value; }
		public MessagePackObject(float value) { _value = value; }
		public MessagePackObject(IList<MessagePackObject> value) { _value = value; }
		public MessagePackObject(MessagePackObjectDictionary value) { _value = value; }

		public bool IsNil => _value == null;
		public bool IsRaw => _value is string || _value is byte[];
		public bool IsList => _value is IList<MessagePackObject>;
		public bool IsDictionary => _value is MessagePackObjectDictionary;
		internal object Value => _value;

		bool IsInteger => _value is long || _value is ulong;

		InvalidOperationException Mismatch(string to) =>
			new InvalidOperationException($"Cannot convert MessagePackObject {ToString()} to {to}.");

		public string AsString()
		{
			switch (_value)
			{
				case null: return null;
				case string s: return s;
				case byte[] b: return Encoding.UTF8.GetString(b);
				default: throw Mismatch("String");
			}
		}

		public byte[] AsBinary()
		{
			switch (_value)
			{
				case null: return null;
				case string s: return Encoding.UTF8.GetBytes(s);
				case byte[] b: return b;
				default: throw Mismatch("Byte[]");
			}
		}

		public long AsInt64()
		{
			if (_value is long l) return l;
			throw Mismatch("Int64");
		}

		public int AsInt32()
		{
			if (_value is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
			throw Mismatch("Int32");
		}

		public bool AsBoolean()
		{
			if (_value is bool b) return b;
			throw Mismatch("Boolean");
		}

		public double AsDouble()
		{
			switch (_value)
			{
				case double d: return d;
				case float f: return f;
				case long l: return l;
				case ulong u: return u;
				default: throw Mismatch("Double");
			}
		}

		public float AsSingle() => _value is float f ? f : (float)AsDouble();

		public IList<MessagePackObject> AsList()
		{
			if (_value == null) return null;
			if (_value is IList<MessagePackObject> list) return list;
			throw Mismatch("List");
		}

		public MessagePackObjectDictionary AsDictionary()
		{
			if (_value == null) return null;
			if (_value is MessagePackObjectDictionary dic) return dic;
			throw Mismatch("Dictionary");
		}

		public static implicit operator MessagePackObject(string value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(byte[] value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(bool value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(int value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(long value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(double value) => new MessagePackObject(value);
		public static implicit operator MessagePackObject(float value) => new MessagePackObject(value);
		public static explicit operator string(MessagePackObject value) => value.AsString();
		public static explicit operator int(MessagePackObject value) => value.AsInt32();
		public static explicit operator long(MessagePackObject value) => value.AsInt64();
		public static explicit operator bool(MessagePackObject value) => value.AsBoolean();

		public static bool operator ==(MessagePackObject a, MessagePackObject b) => a.Equals(b);
		public static bool operator !=(MessagePackObject a, MessagePackObject b) => !a.Equals(b);

		public override bool Equals(object obj) => obj is MessagePackObject other && Equals(other);

		public bool Equals(MessagePackObject other)
		{
			object a = _value, b = other._value;
			if (a == null || b == null) return a == b;
			if (a is string sa && b is string sb) return sa == sb;
			if ((a is string || a is byte[]) && (b is string || b is byte[])) return AsBinary().AsSpan().SequenceEqual(other.AsBinary());
			if (a is bool ba) return b is bool bb && ba == bb;
			if (IsNumber(a) && IsNumber(b))
			{
				if (IsInteger && other.IsInteger) return a.Equals(b);
				return AsDouble() == other.AsDouble();
			}
			if (a is IList<MessagePackObject> la && b is IList<MessagePackObject> lb) return la.SequenceEqual(lb);
			if (a is MessagePackObjectDictionary da && b is MessagePackObjectDictionary db)
				return da.Count == db.Count && da.All(p => db.TryGetValue(p.Key, out var v) && v.Equals(p.Value));
			return false;
		}

		static bool IsNumber(object o) => o is long || o is ulong || o is double || o is float;

		public override int GetHashCode()
		{
			switch (_value)
			{
				case null: return 0;
				case string s: return s.GetHashCode();
				case byte[] b: return Encoding.UTF8.GetString(b).GetHashCode();
				case double d: return d == Math.Floor(d) && d >= long.MinValue && d <= long.MaxValue ? ((long)d).GetHashCode() : d.GetHashCode();
				case float f: return new MessagePackObject((double)f).GetHashCode();
				case IList<MessagePackObject> l: return l.Count;
				case MessagePackObjectDictionary m: return m.Count;
				default: return _value.GetHashCode();
			}
		}

		// Top-level strings come back as they are; inside lists and maps they are JSON-quoted.
		public override string ToString() => _value is string s ? s : _value is byte[] b ? Encoding.UTF8.GetString(b) : ToJson();

		string ToJson()
		{
			switch (_value)
			{
				case null: return "null";
				case bool b: return b ? "true" : "false";
				case string s: return Quote(s);
				case byte[] bytes: return Quote(Encoding.UTF8.GetString(bytes));
				case double d: return d.ToString("R", CultureInfo.InvariantCulture);
				case float f: return f.ToString("R", CultureInfo.InvariantCulture);
				case IList<MessagePackObject> l: return "[" + string.Join(",", l.Select(v => v.ToJson())) + "]";
				case MessagePackObjectDictionary m: return "{" + string.Join(",", m.Select(p => p.Key.ToJson() + ":" + p.Value.ToJson())) + "}";
				default: return Convert.ToString(_value, CultureInfo.InvariantCulture);
			}
		}

		static string Quote(string s) => Newtonsoft.Json.JsonConvert.ToString(s);
	}
}
