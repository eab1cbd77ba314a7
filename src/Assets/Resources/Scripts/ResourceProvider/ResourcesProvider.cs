/*
 * One static provider serves every load, and subclasses supply the bytes by overriding
 * LoadDataImplementation. LoadText strips a byte-order mark, if present, and decodes with the
 * matching encoding.
 */
namespace QuavoTo
{
public class ResourcesProvider {

	static public ResourcesProvider provider {
		get;
		set;
	}

	protected virtual byte[] LoadDataImplementation(string name){
		return null;
	}
	
	static public byte[] LoadData(string name){
		// Null provider or empty name returns null without reaching the provider.
		if(provider == null)
			return null;
		if(string.IsNullOrEmpty(name))
			return null;
		return provider.LoadDataImplementation(name);
	}

	static public string LoadText(string name){
		var data = LoadData(name);
		if(data == null)
			return null;
		if(data.Length > 0){
			// Data starting EF BB BF followed by "hi" decodes as "hi" after dropping 3 bytes. If
			// only the lead byte matches, encoding stays null and the whole array is decoded as
			// UTF-8.
			if(data[0]==0xef || data[0]==0xfe || data[0]==0xff){
				int offset = 0;
				System.Text.Encoding encoding = null;
				if(data[0]==0xef && data[1]==0xbb && data[2]==0xbf){
					offset = 3;
					encoding = System.Text.Encoding.UTF8;
				}
				else if(data[0]==0xfe && data[1]==0xff){
					offset = 2;
					encoding = System.Text.Encoding.BigEndianUnicode; // UTF-16BE
				}
				else if(data.Length>1 && data[0]==0xff && data[1]==0xfe){
					offset = 2;
					encoding = System.Text.Encoding.Unicode; // UTF-16LE
				}
				if(encoding != null){
					var tmp = new byte[data.Length-offset];
					System.Buffer.BlockCopy(data, offset, tmp, 0, tmp.Length);
					return encoding.GetString(tmp);
				}
			}
		}
		return System.Text.Encoding.UTF8.GetString(data);
	}
}

}
