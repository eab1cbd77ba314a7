// Replaces LitJson's JsonWriter (what exporters write to), over Newtonsoft.Json's JsonTextWriter.
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
	/// <summary>
	/// Where it rejects a token, this writer throws Newtonsoft's JsonWriterException, whereas
	/// LitJson throws its own JsonException.
	/// </summary>
	public class JsonWriter
	{
		readonly StringWriter _text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
		readonly JsonTextWriter _writer;

		public JsonWriter() { _writer = new JsonTextWriter(_text) { Formatting = Formatting.None }; }

		public void Write(bool value) => _writer.WriteValue(value);
		public void Write(int value) => _writer.WriteValue(value);
		public void Write(long value) => _writer.WriteValue(value);
		public void Write(double value) => _writer.WriteValue(value);
		public void Write(decimal value) => _writer.WriteValue(value);
		public void Write(string value) => _writer.WriteValue(value);
		public void WriteObjectStart() => _writer.WriteStartObject();
		public void WriteObjectEnd() => _writer.WriteEndObject();
		public void WriteArrayStart() => _writer.WriteStartArray();
		public void WriteArrayEnd() => _writer.WriteEndArray();
		public void WritePropertyName(string name) => _writer.WritePropertyName(name);
		internal void WriteNull() => _writer.WriteNull();
		internal void WriteFloat(float value) => _writer.WriteValue(value);

		public override string ToString() { _writer.Flush(); return _text.ToString(); }
	}
}
