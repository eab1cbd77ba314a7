// Replaces MiniJSON's Json (JSON text to Dictionary<string,object>/List<object>/string/long/double/bool/null), over Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not valid JSON, as MiniJSON does.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					if (!reader.Read()) return null;
					var value = Read(reader);
					return reader.Read() ? null : value;
				}
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonTextReader r)
		{
			switch (r.TokenType)
			{
				case JsonToken.StartObject:
					var obj = new Dictionary<string, object>();
					while (r.Read() && r.TokenType != JsonToken.EndObject)
					{
						var key = (string)r.Value;
						r.Read();
						obj[key] = Read(r);
					}
					return obj;
				case JsonToken.StartArray:
					var list = new List<object>();
					while (r.Read() && r.TokenType != JsonToken.EndArray) list.Add(Read(r));
					return list;
				// An integer beyond the long range becomes a double here. MiniJSON reads numbers
				// without a dot with Int64.TryParse and gives 0 when that fails.
				case JsonToken.Integer: return r.Value is long l ? l : (object)(double)(System.Numerics.BigInteger)r.Value;
				case JsonToken.Float: case JsonToken.String: case JsonToken.Boolean: return r.Value;
				case JsonToken.Null: return null;
				default: throw new JsonReaderException("Unexpected JSON token " + r.TokenType);
			}
		}
	}
}
