/*
 * Serializes one language's translation table to a binary stream and back. Write emits a format
 * number, the version string, the language id, the entry count and then key/value string pairs.
 * Read expects that same order, throws on any other format number, and rebuilds the dictionary
 * from scratch.
 */
using System.Collections.Generic;
using System.IO;

namespace QuavoTo
{
	/// <summary>
	/// 1言語分の翻訳テキスト。{TemporaryCachePath}/ms/lang/{languageId} にバイナリで保存する
	/// （FileIOManager.WriteBinary/ReadBinary に Write/Read を渡す）。
	/// </summary>
	public class I18nMaster
	{
		private const int FormatVersion = 1;

		public string Version;
		public int LanguageId;
		public Dictionary<string, I18nMasterData> I18nDict = new Dictionary<string, I18nMasterData>();

		public I18nMaster()
		{
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(FormatVersion);
			writer.Write(Version ?? string.Empty);
			writer.Write(LanguageId);
			writer.Write(I18nDict.Count);
			foreach (var pair in I18nDict)
			{
				writer.Write(pair.Key ?? string.Empty);
				writer.Write(pair.Value.I18nValue ?? string.Empty);
			}
		}

		public void Read(BinaryReader reader)
		{
			int formatVersion = reader.ReadInt32();
			if (formatVersion != FormatVersion)
			{
				throw new System.Exception("unknown version");
			}

			Version = reader.ReadString();
			LanguageId = reader.ReadInt32();
			int count = reader.ReadInt32();
			I18nDict = new Dictionary<string, I18nMasterData>();
			for (int i = 0; i < count; i++)
			{
				var data = new I18nMasterData();
				data.I18nKey = reader.ReadString();
				data.I18nValue = reader.ReadString();
				// A later pair with the same key replaces an earlier one, and a value written as
				// null reads back as an empty string.
				I18nDict[data.I18nKey] = data;
			}
		}
	}
}
