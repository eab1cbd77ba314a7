/*
 * Loads named assets as bytes, after putting the static m_urlPrefix in front of the name. HTTP(S)
 * URLs are fetched with WWW and other paths are read through FileIOManager, and a failed first
 * attempt is retried with a .gadp extension. The bytes are then offered to AssetPack. When it
 * opens them, its header and payload are returned; otherwise the raw bytes come back with a fresh
 * empty header. LoadDataImplementation records each header by name, so GetMeta only answers for
 * names this instance has loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	public class EditorResProvider : ResourcesProvider, ResourceMeta.Provider {
		protected Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();

		public static byte[] LoadAssetFromURL(string url){
			AssetPack.Header header;
			return LoadAssetFromURL(url, out header);
		}
	
		public static byte[] LoadAssetFromURL(string url, out AssetPack.Header header)
		{
			url = m_urlPrefix + url;
			System.IO.MemoryStream m;
			if(url.StartsWith("http")){
				WWW www = new WWW(url);
				// Busy-waits, blocking the calling thread until the download finishes.
				while( !www.isDone ){}
				// The retry happens only when FixAssetExtension changed the URL; it refuses paths
				// with no extension or with .gadp already.
				if(!string.IsNullOrEmpty(www.error) && FixAssetExtension(ref url)){
				www = new WWW(url );
				while( !www.isDone ){}
				}
				if(!string.IsNullOrEmpty(www.error)){
					Debug.Log("LoadAssetFromURL error: " + www.error);
					header = null;
					return null;
				}
				m = new System.IO.MemoryStream(www.bytes);
			}
			else{
				url = System.IO.Path.GetFullPath(url);
				if(!FileIOManager.Instance.Exists(url)){
					FixAssetExtension(ref url);
					if(!FileIOManager.Instance.Exists(url)){
						header = null;
						return null;
					}
				}
				m = new System.IO.MemoryStream(FileIOManager.Instance.FileReadAllBytes(url));
			}
			var pack = new AssetPack();
			// Data that AssetPack cannot open is handed back unchanged.
			if (!pack.Open(new System.IO.BinaryReader(m))) {
				header = new AssetPack.Header();
				return m.ToArray();
			}

			header = pack.ReadHeader();
			byte[] result = pack.ReadData();
			pack.Close();
			return result;
		}

		public static string m_urlPrefix;

		public static string GetURLPrefix(){
			return m_urlPrefix;
		}

		private static bool FixAssetExtension(ref string str){
			string ext = System.IO.Path.GetExtension(str).ToLower();
			if(string.IsNullOrEmpty(ext) || ext == ".gadp")
				return false;
			str = System.IO.Path.ChangeExtension(str, ".gadp");
			return true;
		}

		protected override byte[] LoadDataImplementation(string name){
			AssetPack.Header header;
			var data = LoadAssetFromURL(name, out header);
			// A failed load stores a null header, replacing any earlier one, so GetMeta then
			// returns null for that name.
			m_headers[name] = header;
			return data;
		}

		public ResourceMeta GetMeta(string name){
			AssetPack.Header header;
			if(!m_headers.TryGetValue(name, out header) || (header==null || header.meta==null))
				return null;
			return new ResourceMeta(header.meta);
		}
	}
}
