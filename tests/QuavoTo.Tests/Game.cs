using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
    // One fresh game a test: the server stand-in in-process, empty data folders, the engine reset.
    // The tests run one at a time (the engine stand-in is one static world).
    public sealed class Game : IDisposable
    {
        public readonly ApiServer.Server Server;
        /// <summary>
        /// A new folder for each game, so no test reads another test's files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "quavoto-test-" + Guid.NewGuid().ToString("N"));

        public Game(bool start = true)
        {
            // The engine is reset before the paths are set, so nothing left from the last test
            // uses the new folders.
            Host.Reset();
            Host.DataPath = Path.Combine(folder, "data");
            Host.CachePath = Path.Combine(folder, "cache");
            Server = new ApiServer.Server();
            Server.Start();
            Host.HostMap.Clear();
            // Requests to the server's public host name go to the in-process server on its local
            // port.
            Host.HostMap[new Uri(ApiServer.Server.Host).Host] = "127.0.0.1:" + Server.Port;
            if (start)
            {
                Player.Scenes.Start();
            }
            else
            {
                Player.Scenes.Register();
            }
        }

        // Runs frames until done, read under the server's lock (the server's threads write what it may read).
        public void Until(Func<bool> done, string what, float seconds = 30)
        {
            Assert.True(Host.RunUntil(() => { lock (Server) return done(); }, seconds), "timed out waiting for " + what + "\n" + Host.ScreenText());
        }

        public void Dispose()
        {
            Host.Reset();
            Server.Stop();
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
