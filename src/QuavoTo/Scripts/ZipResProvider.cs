using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace QuavoTo
{
	// Serves the entries of a zip pack (the editor's "pack" argument) by name, as EditorResProvider serves
	// files: an entry written as an AssetPack is unpacked to its data, any other entry is given as it is.
	// The zip is opened for each load, so a pack rewritten by the editor is read afresh.
	public class ZipResProvider : ResourcesProvider {
		readonly string m_packPath;
		readonly bool m_valid;

		public ZipResProvider(string packPath){
			m_packPath = packPath;
			try{
				// The archive is opened once only to check it. On failure m_valid stays false, and
				// every load then returns null instead of throwing.
				using(ZipFile.OpenRead(packPath)){}
				m_valid = true;
			}
			catch(Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException){
				Debug.Log("ZipResProvider: cannot open " + packPath + ": " + e.Message);
			}
		}

		public bool IsValid(){
			return m_valid;
		}

		protected override byte[] LoadDataImplementation(string name){
			if(!m_valid)
				return null;
			byte[] bytes;
			try{
				using(var zip = ZipFile.OpenRead(m_packPath)){
					var entry = Find(zip, name);
					if(entry == null && FixAssetExtension(ref name))
						entry = Find(zip, name);
					if(entry == null)
						return null;
					using(var stream = entry.Open())
					using(var m = new MemoryStream()){
						stream.CopyTo(m);
						bytes = m.ToArray();
					}
				}
			}
			catch(Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException){
				Debug.Log("ZipResProvider: cannot read " + name + ": " + e.Message);
				return null;
			}

			var pack = new AssetPack();
			if(!pack.Open(bytes))
				return bytes;
			pack.ReadHeader();
			byte[] data = pack.ReadData();
			pack.Close();
			return data;
		}

		// The entry of that name ('\' or '/' as separator, no leading "./" or "/"); case is ignored if no entry matches exactly.
		static ZipArchiveEntry Find(ZipArchive zip, string name){
			name = Normalize(name);
			ZipArchiveEntry loose = null;
			foreach(var e in zip.Entries){
				if(e.FullName.EndsWith("/"))
					continue;
				string full = Normalize(e.FullName);
				if(full == name)
					return e;
				// The first case-insensitive match is kept, but the loop goes on, so a later exact
				// match still wins.
				if(loose == null && string.Equals(full, name, StringComparison.OrdinalIgnoreCase))
					loose = e;
			}
			return loose;
		}

		static string Normalize(string name){
			name = name.Replace('\\', '/');
			// Repeated prefixes are all removed: "././a/b.png" becomes "a/b.png", and leading
			// slashes go next.
			while(name.StartsWith("./"))
				name = name.Substring(2);
			return name.TrimStart('/');
		}

		// As EditorResProvider: an asset missing under its own extension may be packed as ".gadp".
		static bool FixAssetExtension(ref string str){
			string ext = Path.GetExtension(str).ToLower();
			// A name with no extension, or one already ending in ".gadp", gives no retry.
			// "bg/sky.png" is retried as "bg/sky.gadp".
			if(string.IsNullOrEmpty(ext) || ext == ".gadp")
				return false;
			str = Path.ChangeExtension(str, ".gadp");
			return true;
		}
	}
}
