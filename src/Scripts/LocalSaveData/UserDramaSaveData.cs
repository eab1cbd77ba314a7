/*
 * Holds a per-drama nickname with a version string and a dirty flag, and moves it in two forms.
 * Unpack builds an instance from a MessagePack map. Write and Read use a fixed binary layout
 * behind a magic id and a format version. The field order in Write and Read must stay the same,
 * and Read throws when either header value differs.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GameClient;

using UnityEngine;

using MsgPack;

namespace QuavoTo
{
    [Serializable]
    public class UserDramaSaveData : IBinaryIOItem
    {
        /// <summary>
        /// Binary format version; Read accepts only this exact value, so changing it makes files
        /// written with the old value unreadable.
        /// </summary>
        private const int V = 1;

        /// <summary>
        /// Built from the same four characters as UserSaveData's magic id, so this header alone
        /// does not tell the two file kinds apart.
        /// </summary>
        static readonly int MagicID = FileIOManager.ToMagicID('G', 'z', 'S', 'a');

        public UserDramaSaveData(string path)
        {
            Path = path;
            Clear();
        }

        public void Clear()
        {
            NickName = "";
            DramaId = 0;
            IsDirty = false;
            Version = "";
        }

        public string Path { get; set; }
        public int DramaId { get; set; }

        public string NickName { get; set; }

        public bool IsDirty { get; set; }
        public string Version { get; set; }

        #region encode decode

        public static UserDramaSaveData Unpack(MessagePackObject obj)
        {
            // Created with an empty path, so an unpacked instance is not tied to a file until Path
            // is set.
            var userDramaSave = new UserDramaSaveData(string.Empty);

            MessagePackObjectDictionary dictMessagePackObject = obj.AsDictionary();

            foreach (System.Collections.Generic.KeyValuePair<MessagePackObject, MessagePackObject> pair in dictMessagePackObject)
            {
                var key = pair.Key.AsString();
                var val = pair.Value;

                // Unknown keys are ignored and missing ones keep the Clear defaults; IsDirty is
                // never set from the map.
                if (string.Equals("drama_id", key))
                {
                    userDramaSave.DramaId = val.AsInt32();
                }
                else if (string.Equals("nickname", key))
                {
                    userDramaSave.NickName = val.AsString();
                }
                else if (string.Equals("version", key))
                {
                    userDramaSave.Version = val.AsString();
                }
            }

            return userDramaSave;
        }

        public void Write(BinaryWriter writer)
        {
            // Layout: int magic, int version, int DramaId, length-prefixed NickName, bool IsDirty,
            // length-prefixed Version.
            writer.Write(MagicID);
            writer.Write(V);

            writer.Write(DramaId);
            writer.Write(NickName);
            writer.Write(IsDirty);
            writer.Write(Version);
        }

        public void Read(BinaryReader reader)
        {
            int magicID = reader.ReadInt32();
            if (magicID != MagicID)
            {
                throw new System.Exception($"read file id error");
            }

            var v = reader.ReadInt32();
            if (v != V)
            {
                throw new System.Exception($"unkown version");
            }

            DramaId = reader.ReadInt32();
            NickName = reader.ReadString();
            IsDirty = reader.ReadBoolean();
            Version = reader.ReadString();
        }

        #endregion
    }
}
