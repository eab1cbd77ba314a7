// Replaces LitJson's JsonMapper (objects to and from JSON, with custom exporters and importers), over Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace LitJson
{
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	public class JsonException : Exception
	{
		public JsonException(string message, Exception inner = null) : base(message, inner) { }
	}

	public static class JsonMapper
	{
		static readonly Dictionary<Type, Action<object, JsonWriter>> exporters = new Dictionary<Type, Action<object, JsonWriter>>();
		static readonly Dictionary<(Type, Type), Func<object, object>> importers = new Dictionary<(Type, Type), Func<object, object>>();

		public static void RegisterExporter<T>(ExporterFunc<T> exporter)
		{
			lock (exporters) exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
		}

		public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
		{
			lock (importers) importers[(typeof(TJson), typeof(TValue))] = input => importer((TJson)input);
		}

		public static string ToJson(object obj)
		{
			var writer = new JsonWriter();
			Write(obj, writer, 0);
			return writer.ToString();
		}

		public static JsonData ToObject(string json) => Parse(json);
		public static T ToObject<T>(string json) => (T)Convert(Parse(json), typeof(T));

		internal static JsonData ToJsonData(object obj) => obj == null ? null : Parse(ToJson(obj));

		// Writing

		static void Write(object obj, JsonWriter w, int depth)
		{
			if (depth > 100) throw new JsonException("Max allowed object depth reached while trying to export from type " + obj?.GetType());
			if (obj == null) { w.WriteNull(); return; }
			var type = obj.GetType();
			Action<object, JsonWriter> exporter;
			lock (exporters) exporters.TryGetValue(type, out exporter);
			if (exporter != null) { exporter(obj, w); return; }
			switch (obj)
			{
				case JsonData data: WriteData(data, w); return;
				case string s: w.Write(s); return;
				case bool b: w.Write(b); return;
				case double d: w.Write(d); return;
				case float f: w.WriteFloat(f); return;
				case decimal m: w.Write(m); return;
				case char c: w.Write(c.ToString()); return;
				case Enum e: w.Write(System.Convert.ToInt64(e)); return;
				// Dates are written in round-trip ISO form here, where LitJson's built-in exporter
				// writes them in the invariant culture's general date and time format.
				case DateTime dt: w.Write(dt.ToString("o", CultureInfo.InvariantCulture)); return;
				case IConvertible conv when type.IsPrimitive: w.Write(conv.ToInt64(CultureInfo.InvariantCulture)); return;
				case IDictionary dic:
					w.WriteObjectStart();
					foreach (DictionaryEntry e in dic) { w.WritePropertyName(System.Convert.ToString(e.Key, CultureInfo.InvariantCulture)); Write(e.Value, w, depth + 1); }
					w.WriteObjectEnd();
					return;
				case IEnumerable list:
					w.WriteArrayStart();
					foreach (var item in list) Write(item, w, depth + 1);
					w.WriteArrayEnd();
					return;
			}
			w.WriteObjectStart();
			foreach (var member in Members(type))
			{
				if (member is PropertyInfo p && (!p.CanRead || p.GetMethod == null || !p.GetMethod.IsPublic)) continue;
				w.WritePropertyName(member.Name);
				Write(member is PropertyInfo pi ? pi.GetValue(obj) : ((FieldInfo)member).GetValue(obj), w, depth + 1);
			}
			w.WriteObjectEnd();
		}

		static void WriteData(JsonData data, JsonWriter w)
		{
			if (data.IsObject)
			{
				w.WriteObjectStart();
				foreach (var pair in data.Pairs) { w.WritePropertyName(pair.Key); if (pair.Value == null) w.WriteNull(); else WriteData(pair.Value, w); }
				w.WriteObjectEnd();
			}
			else if (data.IsArray)
			{
				w.WriteArrayStart();
				foreach (var item in data.Items) { if (item == null) w.WriteNull(); else WriteData(item, w); }
				w.WriteArrayEnd();
			}
			else if (data.GetJsonType() == JsonType.None) w.WriteNull();
			else Write(data.Value, w, 0);
		}

		// Public instance properties (no indexers), then public instance fields, as LitJson maps them.
		static IEnumerable<MemberInfo> Members(Type type) =>
			type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
				.Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance));

		// Reading

		static JsonData Parse(string json)
		{
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					if (!reader.Read()) return null;
					var data = ReadValue(reader);
					if (reader.Read()) throw new JsonException("Unexpected text after the JSON value");
					return data;
				}
			}
			catch (JsonReaderException e) { throw new JsonException(e.Message, e); }
		}

		static JsonData ReadValue(JsonTextReader r)
		{
			switch (r.TokenType)
			{
				case JsonToken.StartObject:
				{
					var obj = JsonData.NewObject();
					while (r.Read() && r.TokenType != JsonToken.EndObject)
					{
						var key = (string)r.Value;
						r.Read();
						obj[key] = ReadValue(r);
					}
					return obj;
				}
				case JsonToken.StartArray:
				{
					var arr = JsonData.NewArray();
					while (r.Read() && r.TokenType != JsonToken.EndArray) arr.Items.Add(ReadValue(r));
					return arr;
				}
				case JsonToken.Integer:
					if (r.Value is long l) return l >= int.MinValue && l <= int.MaxValue ? new JsonData((int)l) : new JsonData(l);
					return new JsonData((double)(System.Numerics.BigInteger)r.Value);
				case JsonToken.Float: return new JsonData((double)r.Value);
				case JsonToken.String: return new JsonData((string)r.Value);
				case JsonToken.Boolean: return new JsonData((bool)r.Value);
				case JsonToken.Null: case JsonToken.Undefined: return null;
				default: throw new JsonException("Unexpected JSON token " + r.TokenType);
			}
		}

		static object Convert(JsonData data, Type type)
		{
			if (type == typeof(JsonData) || type == typeof(object) && data != null && (data.IsObject || data.IsArray)) return data;
			var underlying = Nullable.GetUnderlyingType(type);
			if (data == null)
			{
				if (type.IsValueType && underlying == null) throw new JsonException("Can't assign null to an instance of type " + type);
				return null;
			}
			if (underlying != null) type = underlying;

			if (data.IsObject)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
				{
					var args = type.GetGenericArguments();
					return Activator.CreateInstance(type, data.ContainsKey("Key") ? Convert(data["Key"], args[0]) : null,
						data.ContainsKey("Value") ? Convert(data["Value"], args[1]) : null);
				}
				var instance = Activator.CreateInstance(type, true);
				if (instance is IDictionary dic)
				{
					var kv = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
					foreach (var pair in data.Pairs)
						dic[kv[0] == typeof(string) ? pair.Key : Convert(new JsonData(pair.Key), kv[0])] = Convert(pair.Value, kv[1]);
					return instance;
				}
				foreach (var pair in data.Pairs)
				{
					var member = Members(type).FirstOrDefault(m => m.Name == pair.Key);
					if (member is PropertyInfo p && p.CanWrite) p.SetValue(instance, Convert(pair.Value, p.PropertyType));
					else if (member is FieldInfo f && !f.IsInitOnly) f.SetValue(instance, Convert(pair.Value, f.FieldType));
				}
				return instance;
			}

			if (data.IsArray)
			{
				if (type.IsArray)
				{
					var array = Array.CreateInstance(type.GetElementType(), data.Count);
					for (int i = 0; i < data.Count; i++) array.SetValue(Convert(data[i], type.GetElementType()), i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(type, true);
				var elem = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				foreach (var item in data.Items) list.Add(Convert(item, elem));
				return list;
			}

			var value = data.Value;
			var from = value.GetType();
			Func<object, object> importer;
			lock (importers) importers.TryGetValue((from, type), out importer);
			if (importer != null) return importer(value);
			if (type.IsAssignableFrom(from)) return value;
			if (type.IsEnum) return Enum.ToObject(type, value);
			if (type == typeof(DateTime) && value is string s) return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			try { return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
			catch (Exception e) { throw new JsonException($"Can't assign value '{value}' (type {from}) to type {type}", e); }
		}
	}
}
