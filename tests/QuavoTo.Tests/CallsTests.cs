/*
 * Drives ApiManager requests directly against the in-process server once the game has logged in,
 * then checks both what the server recorded and what the client stored. LoggedIn waits for the
 * login to finish. Reply turns a callback-style request into a blocking bool by running frames
 * until one of the two callbacks fires. Last picks the server's most recent recorded call with a
 * given id. Each test owns its Game and disposes it, so the engine and server are reset before the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

namespace QuavoTo.Tests
{
    // The ApiManager calls no screen makes, on the running program against the server stand-in.
    public class CallsTests
    {
        /// <summary>
        /// Login counts as finished once the master data's I18N lookup returns "Name"; the ?. keeps
        /// the wait going while no MasterDataManager instance exists yet.
        /// </summary>
        static Game LoggedIn()
        {
            var game = new Game();
            game.Until(() => MasterDataManager.Instance?.I18N("NAME") == "Name", "the login");
            return game;
        }

        /// <summary>
        /// ok stays null until the success or the failure callback runs, and Until pumps frames
        /// meanwhile. A request that calls neither callback therefore fails the test with a timeout
        /// instead of returning.
        /// </summary>
        static bool Reply(Game game, Action<Action, Action> call)
        {
            bool? ok = null;
            call(() => ok = true, () => ok = false);
            game.Until(() => ok != null, "the reply");
            return ok.Value;
        }

        /// <summary>
        /// Last throws if the server recorded no call with that id. The cast expects every recorded
        /// call to carry a string "id".
        /// </summary>
        static Dictionary<string, object> Last(Game game, string id) => game.Server.Calls.Last(c => (string)c["id"] == id);

        [Fact]
        public void UserCallsSendWhatTheServerReadsAndReadWhatItAnswers()
        {
            using var game = LoggedIn();
            var api = ApiManager.Instance;
            var status = UserDataManager.Instance;
            string refused = null, url = null;
            Assert.True(Reply(game, (ok, no) => api.RequestUpdateEmail("reader@mail.example", ok, m => no())));
            Assert.Equal("reader@mail.example", status.UserStatus.email);
            // A refused address leaves the stored email at the earlier accepted value, and the
            // server's message reaches the failure callback; the next assertion checks both at
            // once.
            Assert.False(Reply(game, (ok, no) => api.RequestUpdateEmail("no address", ok, m => { refused = m; no(); })));
            Assert.Equal(("Invalid e-mail address.", "reader@mail.example"), (refused, status.UserStatus.email));
            Assert.True(Reply(game, (ok, no) => api.RequestStoreUrl(u => { url = u; ok(); }, no)));
            Assert.Equal("https://store.example/apps/com.example.quavoto.sample", url);
            Assert.True(Reply(game, (ok, no) => api.UpdateTimeStamp(ApiManager.TimeStampType.TICKET_CONSUMED, ok, no)));
            // Only the flag for the requested timestamp type is set in the recorded call:
            // last_login is false and last_ticket_consumed is true.
            Assert.Equal((false, true), ((bool)Last(game, "050010")["last_login"], (bool)Last(game, "050010")["last_ticket_consumed"]));
            Assert.True(Reply(game, (ok, no) => api.RequestSubscribeEvent("chapter_open", "device-token", true, ok, no)));
            Assert.Equal(("chapter_open", "device-token", true), ((string)Last(game, "010002")["key"], (string)Last(game, "010002")["token"], (bool)Last(game, "010002")["remote_regist"]));
            var choice = new UserChoiceRequest { drama_id = 1, episode_id = 2, chapter_id = 1, key = "help", choice_text = "Of course.", question_text = "Help?" };
            Assert.True(Reply(game, (ok, no) => api.RequestUserChoice(choice, ok, no)));
            // The recorded episode_id is a string, so the int 2 from the request is read back as
            // "2".
            Assert.Equal(("help", "Of course.", "2"), ((string)Last(game, "011001")["key"], (string)Last(game, "011001")["choice_text"], (string)Last(game, "011001")["episode_id"]));

            // a ticket comes back only when the refill timer is due
            Assert.True(Reply(game, (ok, no) => api.RequestTicketRefill(ok, no)));
            Assert.Equal(2, status.UserStatus.TicketNum);
            // Moving the server clock 4.1 hours ahead makes the refill timer due, so the next
            // refill raises the count from 2 to 3.
            game.Server.ClockOffset = TimeSpan.FromHours(4.1);
            Assert.True(Reply(game, (ok, no) => api.RequestTicketRefill(ok, no)));
            Assert.Equal(3, status.UserStatus.TicketNum);
        }

        [Fact]
        public void LocalProductsAreBoughtOnlyWithRubies()
        {
            using var game = LoggedIn();
            var api = ApiManager.Instance;
            Assert.True(Reply(game, (ok, no) => api.RequestLocalProductList(1, 0, 1, 2, 1, ok, no)));
            var product = MasterDataManager.Instance.LocalProducts.Values.Single();
            Assert.Equal(("special_scene", 2), (product.Key, product.EpisodeId));
            // With no rubies the call still reports success, yet the product is not marked as
            // purchased.
            Assert.True(Reply(game, (ok, no) => api.RequestLocalPurchase(product, 1, ok, no)));
            Assert.False(MasterDataManager.Instance.IsPurchasedProduct(2, "special_scene"));

            // The product id given to StoreStandIn.PayNext is the one bought next. The paid rubies
            // arrive after the purchase reply, so the test waits for 10 rather than reading the
            // count at once.
            StoreStandIn.PayNext("com.example.quavoto.sample.ruby10");
            Assert.True(Reply(game, (ok, no) => PurchaseManager.Instance.BuyConsumable("com.example.quavoto.sample.ruby10", ok, no)));
            game.Until(() => UserDataManager.Instance.UserStatus.Ruby == 10, "the paid rubies");
            Assert.True(Reply(game, (ok, no) => api.RequestLocalPurchase(product, 1, ok, no)));
            Assert.True(MasterDataManager.Instance.IsPurchasedProduct(2, "special_scene"));
            // The purchase costs 2 rubies: 10 paid in leaves 8.
            Assert.Equal(8, UserDataManager.Instance.UserStatus.Ruby);
        }

        [Fact]
        public void LanguageTextsAreCachedAndDebugCallsKeepToTheServersRules()
        {
            using var game = LoggedIn();
            var api = ApiManager.Instance;
            var master = MasterDataManager.Instance;
            Assert.True(Reply(game, (ok, no) => api.RequestLanguageList(ok, no)));
            Assert.Equal(new[] { "English", "日本語" }, master.LanguageList.Select(l => l.Title));
            Assert.True(Reply(game, (ok, no) => api.RequestI18nMaster(2, ok, no)));
            Assert.Equal("利用規約", master.I18N("TERMS_TITLE", 2));
            // LoadLocalI18n succeeds while the cached texts fit the listed version. After language
            // 2's entry (index 1 of the list) is set to version "2", the same load returns false.
            Assert.True(master.LoadLocalI18n(2));
            master.LanguageList[1].Version = "2";
            Assert.False(master.LoadLocalI18n(2));

            // Waits for the first run's prologue to be ready and for its single save on the
            // server, so the debug reset has a save to remove.
            game.Until(() => game.Server.User.Saves.Count == 1 && GameManager.Instance?.ActiveThread?.IsReadyToPlay == true, "the first run's prologue and its save");
            Assert.True(Reply(game, (ok, no) => api.RequestDebugInit(ok, no)));
            Assert.Empty(game.Server.User.Saves);
            Assert.True(Reply(game, (ok, no) => api.RequestDebugAssetInit(ok, no)));
            Assert.Equal((0, 0), (game.Server.User.Ticket, UserDataManager.Instance.UserStatus.TicketNum));

            GlobalSceneManager.ReloadLoginScene();
            // The reload counts as finished once the server has seen two calls with this id and
            // the texts answer "Name" again.
            game.Until(() => game.Server.Calls.Count(c => (string)c["id"] == "010001") == 2 && master.I18N("NAME") == "Name", "the second login");
            // Single passes only if, across both logins, the server saw exactly one call with this
            // id for language_id "1".
            Assert.Single(game.Server.Calls, c => (string)c["id"] == "070002" && (string)c["language_id"] == "1");
        }
    }
}
