/*
 * Tests of the game's server traffic against the server held in game.Server: login data,
 * episode-start save merging, manifest and asset downloads, story end, purchases, manifest
 * refetching and network failures. Each test starts a full game with InGame and waits until the
 * first chapter plays. It then drives ApiManager or GameManager and checks both the client's
 * stores and the server's records. Requests are asynchronous, so Call and Buy turn them into waits
 * by running frames until the callback fires.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace QuavoTo.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void LoginFillsMasterAndUserDataFromTheServer()
        {
            using var game = InGame();
            var master = MasterDataManager.Instance;
            var drama = master.GetDramaMasterData(DeviceUtil.GetPakcageName());
            // The drama is looked up by the app's package name; the sample has 2 episodes, with
            // episode 1 as its prologue.
            Assert.Equal(("The Sample Drama", 2, 1), (drama.title, drama.EpisodeList.Count, drama.PrologueEpisodeId));
            Assert.Equal(new[] { "English", "日本語" }, master.LanguageList.Select(l => l.Title));
            Assert.Equal("Start", master.I18N("BUTTON_START"));
            Assert.Equal((3, 2), (master.ShopProductResponseData.ProductList.Count, master.ShopProductResponseData.ExchangeProductList.Count));
            Assert.True(PurchaseManager.Instance.IsInitialized());
            var user = game.Server.User;
            var status = UserDataManager.Instance.UserStatus;
            // After login the client's status matches the server user's point, ticket, ruby and
            // identifier.
            Assert.Equal((user.Point, user.Ticket, user.Ruby, user.Identifier), (status.Point, status.TicketNum, status.Ruby, status.identifier));
            var lastLogin = UserDataManager.Instance.UserLocal.LastLoginAt;
            Assert.True(lastLogin > 0);
            // Reloading both stores must give back the same last login time and the server's
            // language, which shows that login stored them.
            UserDataManager.Instance.LoadUserLocalData();
            UserDataManager.Instance.LoadUserStatusData();
            Assert.Equal((lastLogin, user.Lang), (UserDataManager.Instance.UserLocal.LastLoginAt, UserDataManager.Instance.UserStatus.LanguageId));
        }

        [Fact]
        public void EpisodeStartMergesTheServersSavesPerChapter()
        {
            using var game = InGame();
            var gm = GameManager.Instance;
            // The server holds a save for drama 1, episode 2, slot 1 at chapter 2, command 1.
            var server = ServerSave(game, 2);
            Call(done => ApiManager.Instance.RequestEpisodeStart(1, 2, 1, 1, done));
            var local = gm.LoadSaveData(1, 2);
            // The fresh local save takes the server's chapter 2 from command 1, and a backup
            // exists for (1, 2, 2).
            Assert.Equal((2, 1, 1), (local.ChapterId, local.CommandId, local.Point));
            Assert.True(gm.ExistsBackupData(1, 2, 2));

            local.CommandId = 9;
            local.Data.Assign("x = 5");
            gm.WriteData(local);
            // The local save is ahead of the server's (command 9 against 5), and the merge keeps
            // it along with x = 5.
            lock (game.Server) server.CommandId = 5;
            Call(done => ApiManager.Instance.RequestEpisodeStart(1, 2, 2, 1, done));
            Assert.Equal(9, gm.LoadSaveData(1, 2).CommandId);
            Assert.True(gm.LoadSaveData(1, 2).Data.Compare("x == 5"));

            // With the server's command at 0 the local save is replaced: chapter 2, command 1, and
            // x gone.
            lock (game.Server) server.CommandId = 0;
            Call(done => ApiManager.Instance.RequestEpisodeStart(1, 2, 2, 1, done));
            local = gm.LoadSaveData(1, 2);
            Assert.Equal((2, 1, false), (local.ChapterId, local.CommandId, local.Data.Compare("x == 5")));
        }

        [Fact]
        public void ChapterManifestAndAssetsDownloadDecryptAndParse()
        {
            using var game = InGame();
            var gm = GameManager.Instance;
            var drama = gm.LoadedDramaData;
            var manifest = drama.GetManifestData(1);
            var cached = File.ReadAllBytes(gm.GetDramaManifestPath(drama.PackageName, manifest.hash));
            // The cached manifest file holds no plain XML, yet the engine's parsed manifest has
            // the drama's package name.
            Assert.DoesNotContain("<manifest", System.Text.Encoding.UTF8.GetString(cached));
            Assert.Equal(drama.PackageName, gm.Engine.Manifest.PackageName);
            var chapter = gm.Engine.Manifest.Episodes[0].Chapters[0];
            // Each asset is stored under a path built from its hash, and the file's MD5 equals
            // that hash.
            Assert.All(chapter.Assets, a => Assert.Equal(a.Hash, FileUtil.CalcMd5(File.ReadAllBytes(GameManager.ToDramaAssetPath(a.Hash, drama.PackageName)))));
        }

        [Fact]
        public void StoryEndStoresTheSaveOnTheServerAndGivesTheBonusOnce()
        {
            using var game = InGame();
            var save = GameManager.Instance.LoadedSaveData;
            save.CommandId = 4;
            // Before story end is sent, the save has reached command 4 with a variable met set.
            save.Data.Assign("met = 2");
            int point = game.Server.User.Point;
            bool ended = false;
            ApiManager.Instance.RequestStoryEnd(save, () => ended = true);
            // The bonus appears as a modal that must be closed before the callback runs.
            game.Until(() => Host.ScreenText().Contains("You got 10 points"), "the bonus modal");
            Host.Press("BtnOK");
            game.Until(() => ended, "story end");
            // The server keeps this save under the key (1, 1, 1).
            var stored = game.Server.User.Saves[(1, 1, 1)];
            Assert.Equal((1, 4), (stored.ChapterId, stored.CommandId));
            Assert.Contains("met", stored.Data);
            Assert.Equal(point + 10, UserDataManager.Instance.UserStatus.Point);
            Call(done => ApiManager.Instance.RequestStoryEnd(save, done));
            // A second story end for the same save adds no points on the server.
            Assert.Equal(point + 10, game.Server.User.Point);
        }

        [Fact]
        public void PurchaseEndsUnpaidAndAReplayedReceiptGrantsNothing()
        {
            using var game = InGame();
            const string sku = "com.example.quavoto.sample.ruby10";
            // Without PayNext the store does not pay, so the purchase ends false and no 060006
            // call reaches the server.
            Assert.False(Buy(game, sku));
            Assert.Equal((0, 0), (game.Server.User.Ruby, UserDataManager.Instance.UserStatus.Ruby));
            Assert.DoesNotContain("060006", Ids(game));

            StoreStandIn.PayNext(sku);
            Assert.True(Buy(game, sku));
            // Sending the same product's purchase again reaches the server, making two 060006
            // calls, yet ruby stays at 10.
            Call(done => ApiManager.Instance.RequestPurchase(PurchaseManager.Instance.GetProduct(sku), done));
            Assert.Equal((10, 10), (game.Server.User.Ruby, UserDataManager.Instance.UserStatus.Ruby));
            Assert.Equal(2, Ids(game).Count(id => id == "060006"));
        }

        [Fact]
        public void ABrokenOrArchivedManifestIsFetchedAgain()
        {
            using var game = InGame();
            var gm = GameManager.Instance;
            var drama = gm.LoadedDramaData;
            var path = gm.GetDramaManifestPath(drama.PackageName, drama.GetManifestData(1).hash);
            File.WriteAllText(path, "broken");
            // With the cached manifest corrupted and no manifest data held in memory, the start
            // has to use the file.
            drama.ManifestList.Clear();
            gm.RequestGameStart(1, 2);
            game.Until(() => Host.ScreenText().Contains("Download failed"), "the retry popup");
            // The failure deletes the broken file and sends call 020007.
            Assert.False(File.Exists(path));
            Assert.Contains("020007", Ids(game));
            Host.Press("BtnOK");
            // Pressing OK retries, and episode 2 plays with the manifest file written again.
            game.Until(() => gm.ActiveThread != null && gm.LoadedSaveData.EpisodeId == 2 && File.Exists(path), "episode 2 to play");
        }

        [Fact]
        public void AFailedCallShowsTheNetworkErrorAndItsAnalyticsGoWithTheNextCall()
        {
            using var game = InGame();
            var api = new Uri(ApiServer.Server.Host).Host;
            var port = Host.HostMap[api];
            // The API host is mapped to port 1 on the loopback address so that calls fail to
            // connect; the old mapping is kept in port for restoring.
            Host.HostMap[api] = "127.0.0.1:1";
            bool? ok = null;
            ApiManager.Instance.RequestDramaResource(1, "x", new() { "h" }, () => ok = true, () => ok = false);
            game.Until(() => ok == false, "the ignored failure");
            // The failed drama resource request calls its failure callback without showing the
            // network error popup.
            Assert.DoesNotContain("Network error", Host.ScreenText());
            ok = null;
            ApiManager.Instance.RequestUserStatus(() => ok = true, () => ok = false);
            game.Until(() => ok == false, "the failed call");
            // Two frames let the popup for the failed status call appear.
            Host.Frame(); Host.Frame();
            Assert.Contains("Network error. Please try again.", Host.ScreenText());

            Host.HostMap[api] = port;
            Call(done => ApiManager.Instance.RequestUserStatus(done));
            Call(done => ApiManager.Instance.RequestUserStatus(done));
            lock (game.Server)
            {
                // Across both later calls the server records exactly one 011002 call, and its json
                // carries AssetDownloadAnalyticsData.
                var sent = game.Server.Calls.Where(c => (string)c["id"] == "011002").ToList();
                Assert.Single(sent);
                Assert.Contains("AssetDownloadAnalyticsData", (string)sent[0]["json"]);
            }
        }

        /// <summary>
        /// Starts a full game and waits until GameManager runs its first chapter; the caller owns
        /// the game and disposes it.
        /// </summary>
        static Game InGame()
        {
            var game = new Game();
            game.Until(() => GameManager.Instance != null && GameManager.Instance.ActiveThread != null, "the first chapter to play");
            return game;
        }

        static bool Buy(Game game, string sku)
        {
            // paid stays null while the purchase is pending, and its callbacks set it to true or
            // false.
            bool? paid = null;
            PurchaseManager.Instance.BuyConsumable(sku, () => paid = true, () => paid = false);
            game.Until(() => paid != null, "the purchase to end");
            return paid.Value;
        }

        /// <summary>
        /// Stores a save on the server under the key (1, 2, 1) and returns it, so that a test can
        /// change it later under the lock.
        /// </summary>
        static ApiServer.Save ServerSave(Game game, int chapter)
        {
            var s = new ApiServer.Save { DramaId = 1, EpisodeId = 2, StoryId = 2, SaveSlot = 1, ChapterId = chapter, CommandId = 1, MaxChapter = chapter };
            lock (game.Server) game.Server.User.Saves[(1, 2, 1)] = s;
            return s;
        }

        /// <summary>
        /// Hands the request a completion callback and runs frames until it fires, with a limit of
        /// 30; on timeout the failure message includes the screen text.
        /// </summary>
        static void Call(Action<Action> request)
        {
            bool done = false;
            request(() => done = true);
            Assert.True(Host.RunUntil(() => done, 30), "timed out waiting for the server\n" + Host.ScreenText());
        }

        static string[] Ids(Game game)
        {
            // Copies the ids of every call the server has received, under its lock.
            lock (game.Server) return game.Server.Calls.Select(c => (string)c["id"]).ToArray();
        }
    }
}
