/*
 * Checks the start of the game: the first run's login and first episode, a pause that sends the
 * save, a resume that logs in again after an hour away, and how Player.Program's Run handles
 * command lines missing their value.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunLogsInAndStartsThePackagesFirstEpisode()
        {
            using var game = new Game();
            game.Until(() => GameManager.Instance != null && GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData != null, "the first episode");
            // The drama is looked up by the package name, and the loaded save must be on the first
            // episode in its list.
            var drama = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
            Assert.Equal(drama.EpisodeList.First().EpisodeId, GameManager.Instance.LoadedSaveData.EpisodeId);
            Assert.Equal(game.Server.User.Ticket, UserDataManager.Instance.UserStatus.TicketNum);
        }

        [Fact]
        public void PauseInGameSendsTheSaveAndAResumeAfterAnHourLogsInAgain()
        {
            using var game = new Game();
            game.Until(() => GameManager.Instance != null && GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData != null, "the first episode");
            int Count(string id) { lock (game.Server) return game.Server.Calls.Count(c => (string)c["id"] == id); }
            // A pause in game sends one save. Resuming at once adds no login, but moving the last
            // login back by 3601 seconds, just past an hour, makes the next resume log in a second
            // time.
            Host.ApplicationPause(true);
            game.Until(() => Count("050004") == 1, "the save sent on pause");
            Host.ApplicationPause(false);
            Host.RunFor(1);
            Assert.Equal(1, Count("010001"));
            Host.ApplicationPause(true);
            UserDataManager.Instance.UserLocal.LastLoginAt -= 3601;
            Host.ApplicationPause(false);
            game.Until(() => Count("010001") == 2, "the login after an hour away");
            Assert.True(GameManager.Instance.IsInGame);
        }

        [Fact]
        public void PlayerCommandsWithoutTheirValueAreRefusedNotFatal()
        {
            // Run is private and static, so it is reached by reflection; each incomplete line must
            // return the 2.0 it was passed rather than throw.
            var run = typeof(Player.Program).GetMethod("Run", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            foreach (var line in new[] { "wait", "wait x", "slider S", "slider S x", "dropdown D", "dropdown D x", "type", "toggle" })
            {
                Assert.Equal(2.0, run.Invoke(null, new object[] { line, 2.0 }));
            }
        }
    }
}
