/*
 * Exercises the layers below the screens. One test round-trips a save through FileIOManager's
 * binary write and read; the other posts a raw MessagePack request over HTTP to the in-process
 * server and unpacks the answer. Both build the Game with start: false, so scenes are registered
 * but not started and no login traffic runs alongside.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using MsgPack;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void SaveDataWrittenThroughFileIOManagerReadsBackEqual()
        {
            using var game = new Game(start: false);
            // FileIOManager is a component, so it is added to a fresh GameObject; the unstarted
            // game has not created one.
            var files = new GameObject("FileIOManager").AddComponent<FileIOManager>();
            var path = GameManager.ToSaveDataPath(1, 2, 1);
            var save = new UserSaveData(path) { DramaId = 1, EpisodeId = 2, StoryId = 2, ChapterId = 2, CommandId = 7, SaveSlot = 1, Point = 1, Serial = 3, Version = "v1", LastPlayedAt = "2026-12-10" };
            save.Data.Assign("met = 2");
            save.EnableHistoryLog();
            save.HistoryTextIDs.Add(5);
            Assert.True(files.WriteBinary(save));

            var read = new UserSaveData(path);
            Assert.True(files.ReadBinary(read));
            // All header fields are compared as one tuple, so a mismatch shows every value at
            // once.
            Assert.Equal((1, 2, 2, 2, 7, 1, 1, 3, "v1", "2026-12-10"), (read.DramaId, read.EpisodeId, read.StoryId, read.ChapterId, read.CommandId, read.SaveSlot, read.Point, read.Serial, read.Version, read.LastPlayedAt));
            Assert.True(read.Data.Compare("met == 2"));
            Assert.Equal(new[] { 5 }, read.HistoryTextIDs);

            // a drama save shares the magic number but not the version: the read is refused, not misread
            Assert.False(files.ReadBinary(new UserDramaSaveData(path)));
            // Three arbitrary bytes are too short to be a save, and the read returns false rather
            // than throwing.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            Assert.False(files.ReadBinary(new UserSaveData(path)));
            GameManager.DeleteAllSaveData();
            Assert.False(files.Exists(path));
        }

        [Fact]
        public void RequestBytesReachTheServerAndItsAnswerUnpacks()
        {
            using var game = new Game(start: false);
            var request = new UpdateEmailRequest { email = "reader@mail.example" };
            // The request's packed form is wrapped in a MessagePackObject and serialized to the
            // bytes the client would send.
            var body = MessagePackObjectSerializer.Pack(new MessagePackObject(request.packed));
            using var http = new HttpClient();
            // Posts straight to the server's BaseUrl, bypassing the host map the game uses.
            var reply = http.PostAsync(game.Server.BaseUrl + "/api", new ByteArrayContent(body)).Result.Content.ReadAsByteArrayAsync().Result;

            var answer = MessagePackObjectSerializer.Unpack(reply).AsDictionary();
            Assert.True(answer["050012"].AsList()[0].AsBoolean());
            var status = UserStatusData.Unpack(answer["050001"]);
            // The unpacked status carries the server's ticket and ruby counts and the email just
            // sent, so the update is applied before the reply is built.
            Assert.Equal((game.Server.User.Ticket, game.Server.User.Ruby, "reader@mail.example"), (status.TicketNum, status.Ruby, status.email));
        }
    }
}
