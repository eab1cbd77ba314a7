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
            var drama = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
            Assert.Equal(drama.EpisodeList.First().EpisodeId, GameManager.Instance.LoadedSaveData.EpisodeId);
            Assert.Equal(game.Server.User.Ticket, UserDataManager.Instance.UserStatus.TicketNum);
        }
    }
}
