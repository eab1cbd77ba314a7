/*
 * Holds the user's status values, including point, ticket and ruby counts, language id, next
 * free-ticket time stamp, email and identifier. Unpack fills them from a MessagePack map by key.
 * Write and Read use a short binary form led by a version number that Read requires to match
 * exactly.
 */
using System;

using MsgPack;

namespace QuavoTo
{
    public class UserStatusData
    {
        public int Point;
        public int TicketNum;
        public int Ruby;
        public int LanguageId;
        public int NextTicketTimeStamp;

        public string email;
        public string identifier;

        /// <summary>
        /// Written first by Write; Read throws on any other value.
        /// </summary>
        private const int Version = 1;

        public UserStatusData()
        {
        }

        public static UserStatusData Unpack(MessagePackObject obj)
        {
            var sd = new UserStatusData();


            MessagePackObjectDictionary dictMessagePackObject = obj.AsDictionary();


            foreach (System.Collections.Generic.KeyValuePair<MessagePackObject, MessagePackObject> pair in dictMessagePackObject)
            {
                var key = pair.Key.AsString();
                var val = pair.Value;

                // Some map keys differ from the field names: "ticket" fills TicketNum, "lang"
                // fills LanguageId and "free_ticket_time_stamp" fills NextTicketTimeStamp. Unknown
                // keys are ignored.
                if (string.Equals("point", key))
                {
                    sd.Point = val.AsInt32();
                }
                else if (string.Equals("ticket", key))
                {
                    sd.TicketNum = val.AsInt32();
                }
                else if (string.Equals("ruby", key))
                {
                    sd.Ruby = val.AsInt32();
                }
                else if (string.Equals("lang", key))
                {
                    sd.LanguageId = val.AsInt32();
                }
                else if (string.Equals("free_ticket_time_stamp", key))
                {
                    sd.NextTicketTimeStamp = val.AsInt32();
                }
                else if (string.Equals("email", key))
                {
                    sd.email = val.AsString();
                }
                else if (string.Equals("identifier", key))
                {
                    sd.identifier = val.AsString();
                }
            }

            return sd;
        }

        internal void Write(System.IO.BinaryWriter writer)
        {
            // The binary form covers only the version and four ints: Point, TicketNum, Ruby and
            // LanguageId. Read leaves the time stamp, email and identifier as they were.
            writer.Write(Version);

            writer.Write(Point);
            writer.Write(TicketNum);
            writer.Write(Ruby);
            writer.Write(LanguageId);
        }

        internal void Read(System.IO.BinaryReader reader)
        {
            int v = reader.ReadInt32();
            if (v != Version)
            {
                throw new System.Exception($"unkown version");
            }

            Point = reader.ReadInt32();
            TicketNum = reader.ReadInt32();
            Ruby = reader.ReadInt32();
            LanguageId = reader.ReadInt32();
        }
    }
}
