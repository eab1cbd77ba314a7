/*
 * Reads and writes whole files under Unity's data paths, using FileUtil for folders and deletion.
 * Binary records are built in memory by a writer callback and written in one call. They are read
 * back from a full copy of the file.
 */
using System;
using System.IO;
using GameClient;
using UnityEngine;

namespace QuavoTo
{
    public class FileIOManager : SingletonMonoBehaviour<FileIOManager>
    {
        public static string TemporaryCachePath
        {
            get { return Application.temporaryCachePath; }
        }

        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
        }

        public static int ToMagicID(char a, char b, char c, char d)
        {
            // Packs a little-endian id: written with BinaryWriter, the chars a, b, c, d come out
            // in that order. 'A','B','C','D' gives 0x44434241.
            return a | (b << 8) | (c << 16) | (d << 24);
        }

        public bool Exists(string path)
        {
            // True for a file or a folder.
            return File.Exists(path) || Directory.Exists(path);
        }

        public void Delete(string path)
        {
            FileUtil.Delete(path);
        }

        public byte[] FileReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public bool Write(string path, byte[] bytes)
        {
            try
            {
                FileUtil.CreateDirectoryIfNotExist(path);
                // The folder is made first, so a path in a new folder still writes.
                File.WriteAllBytes(path, bytes);
                return true;
            }
            catch (Exception e)
            {
                // A failed write is logged and gives false instead of throwing.
                Debug.LogException(e);
                return false;
            }
        }

        public bool WriteBinary(IBinaryIOItem item)
        {
            return WriteBinary(item.Path, item.Write);
        }

        public bool ReadBinary(IBinaryIOItem item)
        {
            return ReadBinary(item.Path, item.Read);
        }

        public bool WriteBinary(string path, Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    write(writer);
                }
                // ToArray still works after the writer closes the stream, and closing the writer
                // first makes sure everything has been flushed.
                return Write(path, stream.ToArray());
            }
        }

        public bool ReadBinary(string path, Action<BinaryReader> read)
        {
            if (!File.Exists(path))
            {
                // A missing file gives false without logging.
                return false;
            }
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(path))))
                {
                    read(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any error thrown by read, such as a bad magic number, becomes a warning and
                // false; the record may be partly filled.
                Debug.LogWarning("ReadBinary " + path + ": " + e.Message);
                return false;
            }
        }
    }
}
