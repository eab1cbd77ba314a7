/*
 * Wraps the string key/value metadata of one resource and offers typed getters. A static provider
 * registered through SetProvider supplies instances by resource name. A missing key or a null map
 * falls back to the caller's default.
 */
using System.Collections.Generic;

namespace QuavoTo
{
	public class ResourceMeta {
	
		private static ResourceMeta.Provider m_provider;
	
		public interface Provider{
			ResourceMeta GetMeta(string name);
		}

		public ResourceMeta(Dictionary<string, string> meta){
			this.meta = meta;
		}

		public static ResourceMeta GetMeta(string name){
			// Returns null until a provider has been registered.
			return m_provider == null ? null : m_provider.GetMeta(name);
		}

		public Dictionary<string, string> meta {
			get;
			private set;
		}
		public bool Has(string name){
			return GetValue(name) != null;
		}
	
		public string GetString(string name, string defaultValue = ""){
			var v = GetValue(name);
			return v==null ? defaultValue : v;
		}
		public float GetFloat(string name, float defaultValue = 0.0f){
			var v = GetValue(name);
			// Invariant culture makes "1.5" parse the same in every locale. GetInt and GetBool
			// throw on malformed text instead of returning the default.
			return v==null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
		}
		public int GetInt(string name, int defaultValue = 0){
			var v = GetValue(name);
			return v==null ? defaultValue : int.Parse(v);
		}
		public bool GetBool(string name, bool defaultValue = false){
			var v = GetValue(name);
			return v==null ? defaultValue : bool.Parse(v);
		}

		public static void SetProvider(ResourceMeta.Provider provider){
			m_provider = provider;
		}

		private string GetValue(string name){
			string str;
			if(meta != null && meta.TryGetValue(name, out str)){
				return str;
			}
			return null;
		}
	}
}
