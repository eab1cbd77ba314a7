/*
 * Helpers for paths, MD5 hashes as lower-case hex, UTF-8 text without a byte order mark, and
 * creating or deleting folders and files.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
    public static class FileUtil
    {
        public static string CombinePath(params string[] paths)
        {
            // A later rooted segment replaces the earlier ones, as with Path.Combine.
            return Path.Combine(paths);
        }

        public static byte[] GetHash(string text)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(text));
        }

        public static string GetHashString(string text)
        {
            return ToHex(GetHash(text));
        }

        public static string CalcMd5(byte[] bytes)
        {
            return ToHex(MD5.HashData(bytes));
        }

        static string ToHex(byte[] hash)
        {
            // Two lower-case hex digits per byte, so an MD5 gives 32 characters.
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        public static string GetTextWithoutBOM(byte[] bytes)
        {
            var preamble = Encoding.UTF8.GetPreamble();
            // Skips the UTF-8 mark only when the bytes start with it: 5 bytes with the mark decode
            // as 2. Input shorter than the mark is decoded whole.
            int offset = bytes.Length >= preamble.Length && bytes.Take(preamble.Length).SequenceEqual(preamble) ? preamble.Length : 0;
            return Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
        }

        // creates the folder that will hold the file at filePath
        public static void CreateDirectoryIfNotExist(string filePath)
        {
            var directory = GetDirectoryPath(filePath);
            // A bare file name has no folder part, so nothing is created.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public static string GetDirectoryPath(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static void Delete(string path)
        {
            if (Directory.Exists(path))
            {
                // Folders are removed with everything in them; a path that does not exist is
                // ignored.
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
