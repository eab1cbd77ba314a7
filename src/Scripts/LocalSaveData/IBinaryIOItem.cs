using System.IO;

namespace GameClient
{
    // A record that FileIOManager writes to and reads from its own file.
    public interface IBinaryIOItem
    {
        string Path { get; set; }
        void Write(BinaryWriter writer);
        // throws on a bad magic number or version
        void Read(BinaryReader reader);
    }
}
