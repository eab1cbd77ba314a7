/*
 * Holds one saved play position with a timestamp string, serial, version, an Expressions payload
 * and an optional list of history text ids. Unpack fills it from a MessagePack map. Write and Read
 * use a binary layout led by a magic id and a format version. Read checks only the magic id and
 * uses the stored version to skip blocks older files lack: the Expressions JSON below 4 and the
 * history list below 5. Write always emits the current layout, so Write and Read must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GameClient;

using MsgPack;

using UnityEngine;

namespace QuavoTo
{
    [Serializable]
    public class UserSaveData : IBinaryIOItem
    {
        /// <summary>
        /// Same four characters as UserDramaSaveData's magic id, so the header alone does not
        /// separate the two file kinds.
        /// </summary>
        static readonly int MagicID = FileIOManager.ToMagicID('G', 'z', 'S', 'a');

        /// <summary>
        /// Current binary version; Read reads the Expressions JSON when the stored version is at
        /// least 4 and the history list when it is at least 5.
        /// </summary>
        private const int V = 5;

        public UserSaveData(string path)
        {
            this.path = path;
            Clear();
        }

        public void Clear()
        {
            LastPlayedAt = string.Empty; // date
            DramaId = 0;
            Point = 0;
            EpisodeId = 0;
            ChapterId = 0;
            StoryId = 0;
            LanguageId = 0;
            CommandId = 0;
            // Serial starts at 1, not 0.
            Serial = 1;
            Version = "";
            IsDirty = false;
            // A fresh Expressions object, so Clear drops every saved variable; Unpack and Read
            // then load into this instance.
            Data = new Expressions();
            SaveSlot = 0;
        }

        /// <summary>
        /// Path only forwards to the auto-property path, so both always hold the same value.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        public string path { get; set; }
        public int Serial { get; set; }


        // version of game server
        public string Version { get; set; }


        public int DramaId { get; set; }
        public int EpisodeId { get; set; }
        public int StoryId { get; set; }
        public int LanguageId { get; set; }
        public int ChapterId { get; set; }
        public int CommandId { get; set; }
        public int SaveSlot { get; set; }
        public int Point { get; set; }

        /// <summary>
        /// True when ChapterId equals Point; for example ChapterId 3 with Point 3 gives true, and
        /// ChapterId 2 with Point 3 gives false.
        /// </summary>
        public bool IsReachChapterEnd
        {
            // 最後のchapterに到達しているかどうか
            get { return ChapterId == Point; }
        }

        public string LastPlayedAt { get; set; }
        public bool IsDirty { get; set; }
        public Expressions Data { get; set; }

        /// <summary>
        /// Null means history logging is off; Write then stores a count of 0, and Read turns a
        /// stored count of 0 back into null.
        /// </summary>
        public List<int> HistoryTextIDs { get; set; }

        /// <summary>
        /// メッセージログを有効にする
        /// </summary>
        public void EnableHistoryLog()
        {
            // Creates the list only when it is absent, so repeated calls keep the ids already
            // recorded.
            if (this.HistoryTextIDs == null)
            {
                this.HistoryTextIDs = new List<int>();
            }
        }

        #region encode decode

        public static UserSaveData Unpack(MessagePackObject obj)
        {
            // Unlisted keys are ignored and missing keys keep the Clear defaults; HistoryTextIDs
            // and IsDirty are never set from the map.
            var userSave = new UserSaveData(string.Empty);

            MessagePackObjectDictionary dictMessagePackObject = obj.AsDictionary();

            foreach (System.Collections.Generic.KeyValuePair<MessagePackObject, MessagePackObject> pair in dictMessagePackObject)
            {
                var key = pair.Key.AsString();
                var val = pair.Value;

                if (string.Equals("drama_id", key))
                {
                    userSave.DramaId = val.AsInt32();
                }
                else if (string.Equals("episode_id", key))
                {
                    userSave.EpisodeId = val.AsInt32();
                }
                else if (string.Equals("story_id", key))
                {
                    userSave.StoryId = val.AsInt32();
                }
                else if (string.Equals("language_id", key))
                {
                    userSave.LanguageId = val.AsInt32();
                }
                else if (string.Equals("chapter_id", key))
                {
                    userSave.ChapterId = val.AsInt32();
                }
                else if (string.Equals("command_id", key))
                {
                    userSave.CommandId = val.AsInt32();
                }
                else if (string.Equals("save_slot", key))
                {
                    userSave.SaveSlot = val.AsInt32();
                }
                else if (string.Equals("point", key))
                {
                    userSave.Point = val.AsInt32();
                }
                else if (string.Equals("last_played_at", key))
                {
                    userSave.LastPlayedAt = val.AsString();
                }
                else if (string.Equals("serial", key))
                {
                    userSave.Serial = val.AsInt32();
                }
                else if (string.Equals("version", key))
                {
                    userSave.Version = val.AsString();
                }
                else if (string.Equals("data", key))
                {
                    // The "data" value is a JSON string parsed into the existing Data object.
                    userSave.Data.FromJson(val.AsString());
                }
            }

            return userSave;
        }

        public void Write(BinaryWriter writer)
        {
            // Layout: int magic, int V, eight ints from DramaId to Point, length-prefixed
            // LastPlayedAt, int Serial, bool IsDirty, length-prefixed Version, length-prefixed
            // Data JSON, int history count, then that many ints.
            writer.Write(MagicID);
            writer.Write(V);

            writer.Write(DramaId);
            writer.Write(EpisodeId);
            writer.Write(StoryId);
            writer.Write(LanguageId);
            writer.Write(ChapterId);
            writer.Write(CommandId);
            writer.Write(SaveSlot);
            writer.Write(Point);

            writer.Write(LastPlayedAt);
            writer.Write(Serial);
            writer.Write(IsDirty);
            writer.Write(Version);

            // セット
            writer.Write(Data.ToJson());

            if (this.HistoryTextIDs != null)
            {
                // Count first, then each id; for example [10, 12] is written as 2, 10, 12.
                writer.Write(this.HistoryTextIDs.Count);
                for (int i = 0; i < this.HistoryTextIDs.Count; i++)
                {
                    writer.Write(this.HistoryTextIDs[i]);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        public void Read(BinaryReader reader)
        {
            int magicID = reader.ReadInt32();
            if (magicID != MagicID)
            {
                throw new System.Exception($"read file id error");
            }

            // The stored version is read but not rejected; the fields up to Version are read for
            // every version, and only the later blocks depend on v.
            int v = reader.ReadInt32();

            DramaId = reader.ReadInt32();
            EpisodeId = reader.ReadInt32();
            StoryId = reader.ReadInt32();
            LanguageId = reader.ReadInt32();
            ChapterId = reader.ReadInt32();
            CommandId = reader.ReadInt32();
            SaveSlot = reader.ReadInt32();
            Point = reader.ReadInt32();

            LastPlayedAt = reader.ReadString();
            Serial = reader.ReadInt32();
            IsDirty = reader.ReadBoolean();
            Version = reader.ReadString();

            // 拡張されたもの
            if (v >= 4)
            {
                // Below version 4, Data keeps whatever it already held, since Read does not clear
                // it.
                Data.FromJson(reader.ReadString());
            }

            if (v >= 5)
            {
                // メッセージID読み込み

                int count = reader.ReadInt32();
                // A positive count refills the list from scratch; zero sets it to null, matching
                // what Write stores for a null list. Below version 5 the list is left untouched.
                if (count > 0)
                {
                    if (this.HistoryTextIDs != null)
                    {
                        this.HistoryTextIDs.Clear();
                    }
                    else
                    {
                        this.HistoryTextIDs = new List<int>();
                    }

                    for (int i = 0; i < count; i++)
                    {
                        int textID = reader.ReadInt32();
                        this.HistoryTextIDs.Add(textID);
                    }
                }
                else
                {
                    this.HistoryTextIDs = null;
                }
            }

            // NOTE: fix history trial.
            if (this.Data.Variables.ContainsKey("trial"))
            {
                // Whatever the stored version, a "trial" variable loaded into Data is removed
                // after reading, so it never remains after a load.
                this.Data.Variables.Remove("trial");
            }
        }

        #endregion
    }
}
