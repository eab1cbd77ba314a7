/*
 * Plays the prologue and episode 2's first chapter through the UI, then checks which modal a
 * chapter start opens for a given server-clock shift, and what each modal's buttons cost. Gm and
 * Tickets read the singletons on every use, Shown looks for a live component, and Text reads a
 * named Text. EndChapter1 brings a fresh game to the end of chapter 1 and then shifts the clock.
 * Start asks for the same chapter and waits for the expected modal, and Confirm presses a restart
 * button and accepts its confirmation. Server fields are written under the server's lock, because
 * its threads read and write them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
    public class GatingTests
    {
        static GameManager Gm => GameManager.Instance;
        static int Tickets => UserDataManager.Instance.UserStatus.TicketNum;
        static bool Shown<T>() where T : Component => UnityEngine.Object.FindObjectOfType(typeof(T)) != null;
        static string Text(string name) => Host.Find(name)?.GetComponent<Text>()?.text;
        /// <summary>
        /// Waits for a non-empty label, so a countdown not yet filled in is never returned.
        /// </summary>
        static string Countdown(Game game) { game.Until(() => Text("CoolDownTime") is { Length: > 0 }, "the countdown"); return Text("CoolDownTime"); }

        // A new user whose nickname the server knows (no story stops to ask it): from the running prologue, episode 2's chapter 1
        // played to its end in game (its first-finish bonus closed, then the coming-soon modal the game opens), then the server clock moved.
        static void EndChapter1(Game game, double days)
        {
            game.Server.User.Nicknames[1] = "Kai";
            game.Until(() => Gm?.ActiveThread?.IsReadyToPlay == true, "the prologue");
            Gm.RequestGameStart(1, 2, 1);
            EndChapter(game, 1);
            game.Until(Shown<ModalComingSoon>, "coming soon");
            // The clock moves only after the coming-soon modal shows, so chapter 1 itself is
            // played at the unshifted time.
            game.Server.ClockOffset = TimeSpan.FromDays(days);
        }

        // The running chapter's script reaches its end (a first finish shows its bonus).
        static void EndChapter(Game game, int chapter)
        {
            game.Until(() => Gm.LoadedSaveData.EpisodeId == 2 && Gm.LoadedSaveData.ChapterId == chapter && Gm.ActiveThread != null && Gm.ActiveThread.IsReadyToPlay, "chapter " + chapter);
            Host.RunFor(1.5f);
            Gm.EndChapter();
            // The bonus text shows only on a first finish, so a chapter already finished earlier
            // would time out here.
            game.Until(() => Host.ScreenText().Contains("You got"), "the chapter bonus");
            Host.Press("BtnOK");
        }

        static void Start(Game game, Func<bool> shown, string what)
        {
            Gm.RequestGameStart(1, 2, 1);
            game.Until(shown, what);
            // One more frame runs after the modal is found, before the test reads or presses
            // anything in it.
            Host.Frame();
        }

        static void Confirm(Game game, string button)
        {
            // Press returns false while the button is missing, so it is retried until the button
            // exists.
            game.Until(() => Host.Press(button), button);
            game.Until(() => Host.ScreenText().Contains("Restart this chapter"), "the confirm message");
            Host.Frame();
            Host.Press("BtnOK");
        }

        [Fact]
        public void ChapterEndOpensTheModalOfTheSchedule()
        {
            using var game = new Game();
            EndChapter1(game, 0);
            game.Until(Shown<ModalComingSoon>, "coming soon");
            // Four fields: the pattern accepts 01:23:5x:xx up to 02:00:00:xx, which leaves room
            // for the seconds spent playing the chapter.
            Assert.Matches(@"^(01:23:5\d|02:00:00):\d\d$", Countdown(game));
            game.Server.ClockOffset = TimeSpan.FromDays(1.1);
            Start(game, Shown<ModalAheadRead>, "read ahead");
            Assert.Equal("3", Text("Ruby"));
            game.Server.ClockOffset = TimeSpan.FromDays(2.1);
            // At 2.1 days the same start opens the chapter-end modal instead of read-ahead.
            Start(game, Shown<ModalChapterEnd>, "chapter end");
            Gm.EndGame();
            game.Until(() => !Gm.IsInGame && Host.Find("BtnPlay") != null, "the main menu");
            // From the main menu the same request opens the chapter-start modal, which offers
            // chapter 2.
            Start(game, Shown<ModalChapterStart>, "chapter start");
            Assert.Contains("Start chapter 2", Host.ScreenText());
        }

        [Fact]
        public void ContinueUsesATicketOrOffersTheTicketShop()
        {
            using var game = new Game();
            EndChapter1(game, 2.1);
            lock (game.Server) game.Server.User.Ticket = 0;
            // The wait also needs the client's count to be 0, so the modal is opened with the
            // zeroed tickets.
            Start(game, () => Shown<ModalChapterEnd>() && Tickets == 0, "chapter end");
            Host.Press("BtnContinue");
            game.Until(Shown<ModalNotEnoughTicket>, "not enough tickets");
            // Three fields, between 03:00:00 and 04:59:59.
            Assert.Matches(@"^0[34]:\d\d:\d\d$", Countdown(game));
            Host.RunFor(1.5f);
            Assert.InRange(Host.Find("CoolDownObj").transform.localScale.x, 0.7f, 1.3f);
            Host.Press("BtnGetMore");
            game.Until(Shown<ShopProductItem>, "the ticket shop");
            Assert.True(Host.Find("ticketsToggle").GetComponent<Toggle>().isOn);
            Host.Frame();
            Assert.Contains("3 Tickets", Host.ScreenText());
            Host.Press("BtnClose");
            Host.Press("block");
            lock (game.Server) game.Server.User.Ticket = 2;
            // Asks for the status again so the client picks up the server's 2 tickets.
            ApiManager.Instance.RequestUserStatus();
            game.Until(() => Tickets == 2 && Shown<ModalChapterEnd>(), "two tickets");
            Host.Press("BtnContinue");
            game.Until(() => Gm.LoadedSaveData.ChapterId == 2 && Gm.IsInGame, "chapter 2");
            // Continuing spends one ticket: 2 leaves 1.
            Assert.Equal(1, game.Server.User.Ticket);
        }

        [Fact]
        public void RestartAfterTheLastChapterCostsATicket()
        {
            using var game = new Game();
            EndChapter1(game, 2.1);
            Start(game, Shown<ModalChapterEnd>, "chapter end");
            Host.Press("BtnContinue");
            EndChapter(game, 2);
            // The cancel button is retried until the prompt shown after the last chapter exists.
            game.Until(() => Host.Press("BtnCancel"), "the review");
            game.Until(() => !Gm.IsInGame && Host.Find("BtnPlay") != null, "the main menu");
            Start(game, () => Host.Find("ModalChapterRestart(Clone)") != null, "chapter restart");
            Confirm(game, "BtnRestartWithTicket");
            game.Until(() => Gm.IsInGame && Gm.LoadedSaveData.ChapterId == 2 && !Gm.LoadedSaveData.IsReachChapterEnd, "chapter 2 again");
            // The ticket restart leaves the server with no tickets.
            Assert.Equal(0, game.Server.User.Ticket);
        }

        [Fact]
        public void ReadAheadTakesRubiesAndATicketOrOffersTheRubyShop()
        {
            using var game = new Game();
            EndChapter1(game, 1.1);
            Start(game, Shown<ModalAheadRead>, "read ahead");
            Assert.Matches(@"^(01:23:5\d|02:00:00):\d\d$", Countdown(game));
            Host.Press("BtnStartEpisode");
            game.Until(Shown<ModalNotEnoughRuby>, "not enough rubies");
            Host.Press("BtnGetMore");
            game.Until(Shown<ShopProductItem>, "the ruby shop");
            Assert.True(Host.Find("rubiesToggle").GetComponent<Toggle>().isOn);
            UnityEngine.Purchasing.StoreStandIn.PayNext("com.example.quavoto.sample.ruby50");
            Host.Press("ShopRubyItem(Clone)");
            game.Until(() => UserDataManager.Instance.UserStatus.Ruby == 55 && Host.ScreenText().Contains("Purchase complete"), "55 rubies");
            Host.Frame();
            Host.Press("BtnOK");
            Host.Press("BtnClose");
            Host.Press("block");
            Host.Press("BtnStartEpisode");
            game.Until(() => Gm.LoadedSaveData.ChapterId == 2 && Gm.IsInGame, "chapter 2");
            // The user had 5 rubies before buying 50. Reading ahead then takes 3 rubies and one
            // ticket: 55 leaves 52.
            Assert.Equal((52, 1), (game.Server.User.Ruby, game.Server.User.Ticket));
        }

        [Fact]
        public void WithoutATicketOnlyTheFirstChapterRestarts()
        {
            using var game = new Game();
            EndChapter1(game, 1.1);
            lock (game.Server) game.Server.User.Ticket = 0;
            Start(game, () => Shown<ModalAheadRead>() && Tickets == 0, "read ahead");
            // The modal reference is kept so the final wait can see it destroyed; read == null
            // relies on Unity's equality, which reports a destroyed object as null.
            var read = UnityEngine.Object.FindObjectOfType(typeof(ModalAheadRead));
            Host.Press("BtnStartEpisode");
            game.Until(Shown<ModalNotEnoughTicket>, "not enough tickets");
            Host.Press("block");
            Confirm(game, "BtnRestartEpisode");
            game.Until(() => read == null && Gm.IsInGame && Gm.ActiveThread != null, "chapter 1 again");
            // Chapter 1 restarts at point 0, and the server still has 0 tickets, so this restart
            // costs nothing.
            Assert.Equal((1, 0, 0), (Gm.LoadedSaveData.ChapterId, Gm.LoadedSaveData.Point, game.Server.User.Ticket));
        }

        // The local save gone while a chapter modal is open (the server keeps it): the modal still opens or restarts the chapter.
        [Theory]
        [InlineData(0, typeof(ModalComingSoon), "BtnRestartEpisode", 1)]
        [InlineData(1.1, typeof(ModalAheadRead), "BtnRestartEpisode", 1)]
        [InlineData(1.1, typeof(ModalAheadRead), "BtnStartEpisode", 2)]
        [InlineData(2.1, typeof(ModalChapterEnd), "BtnContinue", 2)]
        [InlineData(2.1, typeof(ModalChapterStart), "BtnRestartChapter", 1)]
        [InlineData(2.1, typeof(ModalChapterStart), "BtnContinue", 2)]
        public void WithoutALocalSaveTheModalsStillOpenTheChapter(double days, Type modal, string button, int chapter)
        {
            using var game = new Game();
            EndChapter1(game, days);
            // 3 rubies is exactly the read-ahead cost, so BtnStartEpisode can open chapter 2 at
            // 1.1 days.
            lock (game.Server) game.Server.User.Ruby = 3;
            // The chapter-start modal comes from the main menu, so the game is ended first.
            if (modal == typeof(ModalChapterStart))
            {
                Gm.EndGame();
                game.Until(() => !Gm.IsInGame && Host.Find("BtnPlay") != null, "the main menu");
            }
            // At 0 days the coming-soon modal is already open from EndChapter1, so no start
            // request is made.
            if (days > 0) Start(game, () => UnityEngine.Object.FindObjectOfType(modal) != null, modal.Name);
            var shown = UnityEngine.Object.FindObjectOfType(modal);
            Gm.DeleteSaveData(1, 2, 1);
            // Chapter 1 buttons go through the restart confirmation; the others open chapter 2 at
            // once.
            if (chapter == 1) Confirm(game, button); else Host.Press(button);
            game.Until(() => shown == null && Gm.IsInGame && Gm.LoadedSaveData.ChapterId == chapter && !Gm.LoadedSaveData.IsReachChapterEnd, "chapter " + chapter);
        }
    }
}
