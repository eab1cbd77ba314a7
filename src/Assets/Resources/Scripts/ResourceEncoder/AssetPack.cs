using System.Collections.Generic;
using System.IO;

namespace QuavoTo
{
    // A packed asset (".gadp"): "GADP", version, the header's meta pairs, then the data.
    // Open refuses any other bytes, so callers fall back to the raw file.
    public class AssetPack
    {
        const int Magic = 0x50444147; // "GADP"
        const int Version = 1;

        public class Header
        {
            public Dictionary<string, string> meta = new Dictionary<string, string>();
        }

        BinaryReader m_reader;

        public static void Write(BinaryWriter writer, Header header, byte[] data)
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(header.meta.Count);
            foreach (var pair in header.meta)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
            writer.Write(data.Length);
            writer.Write(data);
        }

        public bool Open(byte[] bytes)
        {
            return Open(new BinaryReader(new MemoryStream(bytes)));
        }

        public bool Open(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            if (stream.Length - stream.Position < 8 || reader.ReadInt32() != Magic || reader.ReadInt32() != Version)
            {
                return false;
            }
            m_reader = reader;
            return true;
        }

        public Header ReadHeader()
        {
            var header = new Header();
            int count = m_reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                header.meta[m_reader.ReadString()] = m_reader.ReadString();
            }
            return header;
        }

        public byte[] ReadData()
        {
            return m_reader.ReadBytes(m_reader.ReadInt32());
        }

        public void Close()
        {
            m_reader.Dispose();
            m_reader = null;
        }
    }
}
