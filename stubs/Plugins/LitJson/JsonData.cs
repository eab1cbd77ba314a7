// Replaces LitJson's JsonData: a JSON value tree (object keys keep their order).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

	public class JsonData
	{
		JsonType _type;
		object _value;
		OrderedDictionary<string, JsonData> _object;
		List<JsonData> _array;

		public JsonData() { }
		public JsonData(bool value) { _type = JsonType.Boolean; _value = value; }
		public JsonData(int value) { _type = JsonType.Int; _value = value; }
		public JsonData(long value) { _type = JsonType.Long; _value = value; }
		public JsonData(double value) { _type = JsonType.Double; _value = value; }
		public JsonData(string value) { _type = JsonType.String; _value = value; }

		internal static JsonData NewObject() => new JsonData { _type = JsonType.Object, _object = new OrderedDictionary<string, JsonData>() };
		internal static JsonData NewArray() => new JsonData { _type = JsonType.Array, _array = new List<JsonData>() };
		internal object Value => _value;

		public JsonType GetJsonType() => _type;
		public bool IsObject => _type == JsonType.Object;
		public bool IsArray => _type == JsonType.Array;
		public bool IsString => _type == JsonType.String;
		public bool IsInt => _type == JsonType.Int;
		public bool IsLong => _type == JsonType.Long;
		public bool IsDouble => _type == JsonType.Double;
		public bool IsBoolean => _type == JsonType.Boolean;

		/// <summary>
		/// Scalars and an unset value count as 0 here, whereas LitJson's Count throws
		/// InvalidOperationException for anything but an object or array.
		/// </summary>
		public int Count => _type == JsonType.Object ? _object.Count : _type == JsonType.Array ? _array.Count : 0;
		public ICollection<string> Keys => AsObject().Keys;
		internal IList<JsonData> Items => AsArray();
		internal IEnumerable<KeyValuePair<string, JsonData>> Pairs => AsObject();

		public bool ContainsKey(string key) => AsObject().ContainsKey(key);

		public JsonData this[string key]
		{
			get => AsObject()[key];
			set => AsObject()[key] = value;
		}

		public JsonData this[int index]
		{
			get => _type == JsonType.Object ? _object.GetAt(index).Value : AsArray()[index];
			set { if (_type == JsonType.Object) _object.SetAt(index, value); else AsArray()[index] = value; }
		}

		public int Add(object value)
		{
			var list = AsArray();
			list.Add(value as JsonData ?? JsonMapper.ToJsonData(value));
			return list.Count - 1;
		}

		OrderedDictionary<string, JsonData> AsObject()
		{
			if (_type == JsonType.None) { _type = JsonType.Object; _object = new OrderedDictionary<string, JsonData>(); }
			if (_type != JsonType.Object) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			return _object;
		}

		List<JsonData> AsArray()
		{
			if (_type == JsonType.None) { _type = JsonType.Array; _array = new List<JsonData>(); }
			if (_type != JsonType.Array) throw new InvalidOperationException("Instance of JsonData is not a list");
			return _array;
		}

		public string ToJson() => JsonMapper.ToJson(this);
		/// <summary>
		/// Numbers print with the invariant culture here, so 1.5 always gives "1.5". LitJson
		/// formats doubles with the current culture.
		/// </summary>
		public override string ToString() => _type == JsonType.Object ? "JsonData object" : _type == JsonType.Array ? "JsonData array"
			: _value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : _value?.ToString() ?? "";

		public static implicit operator JsonData(bool value) => new JsonData(value);
		public static implicit operator JsonData(int value) => new JsonData(value);
		public static implicit operator JsonData(long value) => new JsonData(value);
		public static implicit operator JsonData(double value) => new JsonData(value);
		public static implicit operator JsonData(string value) => new JsonData(value);

		T Get<T>(JsonType type) => _type == type ? (T)_value : throw new InvalidCastException($"Instance of JsonData doesn't hold a {type}");
		public static explicit operator string(JsonData data) => data.Get<string>(JsonType.String);
		public static explicit operator bool(JsonData data) => data.Get<bool>(JsonType.Boolean);
		public static explicit operator int(JsonData data) => data._type == JsonType.Long ? checked((int)(long)data._value) : data.Get<int>(JsonType.Int);
		public static explicit operator long(JsonData data) => data._type == JsonType.Int ? (int)data._value : data.Get<long>(JsonType.Long);
		public static explicit operator double(JsonData data) => data._type == JsonType.Double ? (double)data._value : data._type == JsonType.Int ? (int)data._value
			: data._type == JsonType.Long ? (long)data._value : data.Get<double>(JsonType.Double);
		public static explicit operator float(JsonData data) => (float)(double)data;
	}
}
