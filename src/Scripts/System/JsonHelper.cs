using System;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuavoTo
{
    // JSON for the scene state, the modules' state copies and the editor messages.
    // ToJson writes an object's public fields and properties; FromJson<T> reads them back,
    // including the modules' List<KeyValuePair<string, T>> (as {"Key":..,"Value":..}) and
    // lists of a base type holding subclasses (tagged with "$type", game types only).
    public static class JsonHelper
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.Auto,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            SerializationBinder = new GameTypesBinder(),
            Formatting = Formatting.None,
        };

        public static string ToJson(object obj)
        {
            var data = obj as JsonData;
            if (data != null)
            {
                return data.ToJson();
            }
            return JsonConvert.SerializeObject(obj, s_settings);
        }

        // The JSON as LitJson data; null when it cannot be read.
        public static JsonData FromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonMapper.ToObject(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        // "$type" may only name a type of the game itself.
        class GameTypesBinder : ISerializationBinder
        {
            readonly DefaultSerializationBinder m_default = new DefaultSerializationBinder();

            public Type BindToType(string assemblyName, string typeName)
            {
                var gameAssembly = typeof(JsonHelper).Assembly;
                if (assemblyName != null && assemblyName != gameAssembly.GetName().Name)
                {
                    throw new JsonSerializationException("type not allowed: " + typeName + ", " + assemblyName);
                }
                var type = gameAssembly.GetType(typeName);
                if (type == null)
                {
                    throw new JsonSerializationException("unknown type: " + typeName);
                }
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                m_default.BindToName(serializedType, out assemblyName, out typeName);
            }
        }
    }
}
