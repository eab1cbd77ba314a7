/*
 * Drives the shop through the main menu. Each test starts a Game, ends the prologue's episode to
 * reach the menu, opens the shop with a button and waits for a tab's toggle to be on. It then
 * presses items and checks the counters, the item counts, the server's user and the calls the
 * server recorded. The static helpers read the shared GameManager and UserDataManager singletons
 * and the Host's scene, so they only give meaningful values while a Game is running. Message waits
 * for a text on screen and dismisses it with BtnOK, and each purchase or exchange result is
 * cleared this way before the next press.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
    public class ShopTests
    {
        static GameManager Gm => GameManager.Instance;
        static UserStatusData Status => UserDataManager.Instance.UserStatus;
        static string Text(string name) => Host.Find(name)?.GetComponent<Text>()?.text;
        static int Items => Host.Find("ScrollView/Content").transform.childCount;
        /// <summary>
        /// Counts the recorded server calls whose "id" entry matches, holding the lock on the
        /// server object while it reads, as the exchange test also does before it writes the user.
        /// </summary>
        static int CallsOf(Game game, string id) { lock (game.Server) return game.Server.Calls.Count(c => (string)c["id"] == id); }

        // The main menu after the first run's prologue.
        static void Menu(Game game)
        {
            // A first run plays the prologue, so the menu is reached only after a game with loaded
            // save data is running and has then been ended.
            game.Until(() => Gm != null && Gm.IsInGame && Gm.LoadedSaveData != null, "the prologue");
            Gm.EndGame();
        }

        // The shop from a main-menu button, on the tab that toggle shows.
        static void Shop(Game game, string button, string tab)
        {
            Menu(game);
            game.Until(() => Host.Press(button), "the main menu");
            On(game, tab);
        }

        static void On(Game game, string tab)
        {
            // Waits for the named toggle to be on, then runs one more frame before the caller
            // reads the tab's contents through Items or Text.
            game.Until(() => Host.Find(tab)?.GetComponent<Toggle>().isOn == true, tab);
            Host.Frame();
        }

        static void Tab(Game game, string tab)
        {
            Host.Press(tab);
            On(game, tab);
        }

        static void Message(Game game, string text)
        {
            game.Until(() => Host.ScreenText().Contains(text), text);
            Host.Frame();
            Host.Press("BtnOK");
        }

        [Fact]
        public void StoreProductsSellOnlyWhenTheStorePays()
        {
            using var game = new Game();
            Shop(game, "BtnAddRuby", "rubiesToggle");
            // A new user's counters read 5 coins, 2 tickets and 0 rubies, and the rubies tab lists
            // 2 items.
            Assert.Equal(("5", "2", "0"), (Text("coinsCounter"), Text("ticketsCounter"), Text("rubiesCounter")));
            Assert.Equal(2, Items);
            Assert.Contains("50 Rubies", Host.ScreenText());
            Host.Press("ShopRubyItem(Clone)");
            // With no payment queued the first press fails, and neither rubies nor a counted call
            // reach the server.
            Message(game, "Purchase failed.");
            Assert.Equal((0, 0), (game.Server.User.Ruby, CallsOf(game, "060006")));
            // After PayNext names the product, the same press succeeds: the server's rubies go
            // from 0 to 55, one call with that id is recorded and the product is confirmed.
            StoreStandIn.PayNext("com.example.quavoto.sample.ruby50");
            Host.Press("ShopRubyItem(Clone)");
            Message(game, "Purchase complete.");
            Assert.Equal((55, 1), (game.Server.User.Ruby, CallsOf(game, "060006")));
            Assert.Contains("com.example.quavoto.sample.ruby50", StoreStandIn.Confirmed);
            // The counter follows the server's value, so the test waits for it to read 55 instead
            // of asserting it at once.
            game.Until(() => Text("rubiesCounter") == "55", "55 rubies");
            Tab(game, "ticketsToggle");
            Assert.Equal(1, Items);
            Tab(game, "coinsToggle");
            Assert.Equal(2, Items);
            // Closing the shop and opening it from the header's ticket item lands on the tickets
            // tab.
            Host.Press("BtnClose");
            Host.Press("HeaderTicketItem(Clone)/BtnOpenShop");
            On(game, "ticketsToggle");
        }

        [Fact]
        public void ExchangeNeedsThePointsItCosts()
        {
            using var game = new Game();
            Shop(game, "BtnAddTicket", "ticketsToggle");
            Tab(game, "coinsToggle");
            Host.Press("ShopExchangeTicketItem(Clone)");
            Message(game, "Not enough points.");
            Assert.Equal(0, CallsOf(game, "060004"));
            // Points are set on the server and a status request carries them to the coins counter;
            // the exchange costs 30 of the 100, which leaves 70, and tickets go from 2 to 3.
            lock (game.Server) game.Server.User.Point = 100;
            ApiManager.Instance.RequestUserStatus();
            game.Until(() => Text("coinsCounter") == "100", "100 points");
            Host.Press("1 ticket for 30 points");
            Message(game, "Exchange complete.");
            Assert.Equal(("70", "3"), (Text("coinsCounter"), Text("ticketsCounter")));
        }

        [Fact]
        public void OfferWallShowsNoRewardAndReloadsTheStatus()
        {
            using var game = new Game();
            Shop(game, "BtnAddRuby", "rubiesToggle");
            // The status-load count is taken before the press, so only the reload after the offer
            // wall is counted: exactly one, with rubies and tickets unchanged.
            int loads = CallsOf(game, "050001");
            Host.Press("BtnTapjoy");
            game.Until(() => CallsOf(game, "050001") > loads && Host.Find("ModalLoading(Clone)") == null, "the status");
            Assert.Equal((0, 2, 1), (Status.Ruby, Status.TicketNum, CallsOf(game, "050001") - loads));
        }

        [Fact]
        public void TicketRefillsWhenTheHeaderCountdownEnds()
        {
            using var game = new Game();
            Menu(game);
            // The countdown reads hh:mm:ss, eight characters, and for a new user it starts with 03
            // or 04 hours.
            game.Until(() => Text("CountDownText")?.Length == 8, "the countdown");
            Assert.Matches(@"^0[34]:\d\d:\d\d$", Text("CountDownText"));
            // Setting the refill time two seconds after the server's now and reloading the status
            // makes the header count down into 00:00:0x.
            lock (game.Server) game.Server.User.FreeTicketTimeStamp = game.Server.Now.ToUnixTimeSeconds() + 2;
            ApiManager.Instance.RequestUserStatus();
            game.Until(() => Text("CountDownText")?.StartsWith("00:00:0") == true, "the last seconds");
            // No call with that id is sent before the refill. Afterwards the server has 3 tickets
            // and a timestamp of 0, and the countdown object is gone.
            Assert.Equal(0, CallsOf(game, "050011"));
            game.Until(() => Status.TicketNum == 3 && Text("HeaderTicketItem(Clone)/NumText") == "3", "the third ticket");
            Assert.Equal((3, 0L), (game.Server.User.Ticket, game.Server.User.FreeTicketTimeStamp));
            game.Until(() => Host.Find("CountDown") == null, "the countdown closed");
        }
    }
}
