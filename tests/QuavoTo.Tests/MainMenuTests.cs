/*
 * Starts a later run and drives the main menu: header counts and music, settings, nickname input,
 * shop tabs, exit, new game and continue, and a resume after a pause. StartAtMenu builds the Game
 * unstarted, sets the server's rubies and writes the local user file naming the last played drama.
 * Only then does it start the scenes and wait for the active screen to be named MainMenu. Menu and
 * Screen look up the IndividualScreen on every call, so they follow a reloaded scene. Num reads
 * the NumText child of a header item.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
    public class MainMenuTests
    {
        // a later run (the last played drama set): the start opens MainScene's main menu
        static Game StartAtMenu(int ruby = 0)
        {
            var game = new Game(start: false);
            // Set before the scenes start, so the first status the client receives already has the
            // rubies.
            game.Server.User.Ruby = ruby;
            new UserLocalData { LastPlayedDramaId = 1 }.ToJson(out var json);
            // Each Game begins with an empty data folder, so the data subfolder is created before
            // user_local.json is written there.
            Directory.CreateDirectory(Path.Combine(Host.DataPath, "data"));
            File.WriteAllText(Path.Combine(Host.DataPath, "data", "user_local.json"), json);
            Player.Scenes.Start();
            game.Until(() => Screen() == "MainMenu", "the main menu");
            return game;
        }

        /// <summary>
        /// Object is UnityEngine.Object, because the file imports UnityEngine and not System.
        /// </summary>
        static IndividualScreen Menu => (IndividualScreen)Object.FindObjectOfType(typeof(IndividualScreen));
        static string Screen() => Menu != null && Menu.ActualScreen != null ? Menu.ActualScreen.name : null;
        static string Num<T>() => ((Component)Object.FindObjectOfType(typeof(T))).transform.Find("NumText").GetComponent<Text>().text;
        /// <summary>
        /// Counts as in game only once a save is loaded and the GameUIManager object exists, not
        /// just on the flag.
        /// </summary>
        static bool InGame() => GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData != null && Host.Find("GameUIManager") != null;

        [Fact]
        public void LaterRunOpensTheMainMenuWithItsBgmAndTheServersCounts()
        {
            using var game = StartAtMenu(ruby: 7);
            Assert.False(GameManager.Instance.IsInGame);
            Assert.True(AudioManager.getChannel(AudioGroup.GroupType.BGM, "MainMenuBGM").source.isPlaying);
            // The ruby count is waited for; the ticket count is then compared with the server's
            // value directly.
            game.Until(() => Num<HeaderRubyItem>() == "7", "the ruby count");
            Assert.Equal(game.Server.User.Ticket.ToString(), Num<HeaderTicketItem>());
        }

        [Fact]
        public void SettingsScreenAppliesTextSizeBgmAndResolution()
        {
            using var game = StartAtMenu();
            Assert.True(Host.Press("BtnGoSettings"));
            game.Until(() => Screen() == "Settings", "the settings screen");
            var sample = Host.Find("Portrait/Settings/TextSizeSetting/context").GetComponent<Text>();
            Host.Press("BtnTextBig");
            Host.Frame();
            // The text size is stored in PlayerPrefs as 1 for big and 0 for normal, and the sample
            // text takes the matching size after one frame.
            Assert.Equal((1, GameTextUI.bigFontSize), (PlayerPrefs.GetInt("useBigFont"), sample.fontSize));
            Host.Press("BtnTextNormal");
            Host.Frame();
            Assert.Equal((0, GameTextUI.smallFontSize), (PlayerPrefs.GetInt("useBigFont"), sample.fontSize));
            Host.SetToggle("TglBgm", false);
            // The BGM toggle sets the main menu BGM volume to 0 when off and 1 when on.
            Assert.Equal(0f, AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM));
            Host.SetToggle("TglBgm", true);
            Assert.Equal(1f, AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM));
            Host.SetDropdown("CMBScreenResolutions", 0);
            Host.Press("BtnSetResolution");
            Host.Frame();
            // Dropdown entry 0 sets the screen to 1024 by 576.
            Assert.Equal((1024, 576), (UnityEngine.Screen.width, UnityEngine.Screen.height));
            Host.Press("BtnBack");
            game.Until(() => Screen() == "MainMenu", "back to the main menu");
        }

        [Fact]
        public void NicknameOkStaysDisabledUntilTheNameIsValid()
        {
            using var game = StartAtMenu();
            // With a stored default name that has a leading space, OK starts disabled.
            UserDataManager.Instance.UserLocal.DefaultName = " Bob";
            Host.Press("BtnUserSettings");
            game.Until(() => Host.Find("m_okButton") != null, "the nickname input");
            var ok = Host.Find("m_okButton").GetComponent<Button>();
            Assert.False(ok.interactable);
            // Empty, blank, leading-space and 40-character names all keep OK disabled; the string
            // passed to Assert.False names the failing case.
            foreach (var bad in new[] { "", "  ", " Bob", new string('x', 40) })
            {
                Assert.True(Host.Type("m_inputField", bad));
                Assert.False(ok.interactable, bad);
            }
            Host.Type("m_inputField", "Bob");
            Assert.True(Host.Press("m_okButton"));
            Assert.Equal("Bob", UserDataManager.Instance.UserLocal.DefaultName);
            // An accepted name goes both to the local user data and to the loaded drama save.
            Assert.Equal("Bob", GameManager.Instance.LoadedDramaSaveData.NickName);
        }

        [Fact]
        public void ShopButtonsOpenTheShopOnTheirTabAndExitQuits()
        {
            using var game = StartAtMenu();
            Host.Press("BtnAddRuby");
            game.Until(() => Host.Find("ShopRubyItem(Clone)") != null, "the ruby tab");
            Assert.True(Host.Find("rubiesToggle").GetComponent<Toggle>().isOn);
            Host.Press("BtnClose");
            Host.Press("BtnAddTicket");
            game.Until(() => Host.Find("ShopTicketItem(Clone)") != null, "the ticket tab");
            Assert.True(Host.Find("ticketsToggle").GetComponent<Toggle>().isOn);
            Host.Press("BtnClose");
            Host.Press("BtnExit");
            // Exit ends the run through a quit request, not by changing the screen.
            game.Until(() => Host.QuitRequested, "the quit");
        }

        [Fact]
        public void ContinueStartsTheFirstEpisodeAndNewGameResetsItOnTheServerThenPlays()
        {
            using var game = StartAtMenu();
            // no save yet: the new game starts at once
            Host.Press("BtnNewGame");
            game.Until(() => Host.Find("cancel") != null, "the reset confirmation");
            Host.Press("BtnOK");
            // Confirming the reset opens a game directly from the menu.
            game.Until(InGame, "the new game");
            GameManager.Instance.EndGame();
            game.Until(() => Screen() == "MainMenu", "the main menu");
            Host.Press("BtnContinueGame");
            game.Until(InGame, "the first episode");
            // GetPakcageName is used as named; the loaded episode must be the first in that
            // drama's episode list.
            var first = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName()).EpisodeList.First().EpisodeId;
            Assert.Equal(first, GameManager.Instance.LoadedSaveData.EpisodeId);
            GameManager.Instance.EndGame();
            game.Until(() => Screen() == "MainMenu", "the main menu again");
            Host.Press("BtnNewGame");
            game.Until(() => Host.Find("cancel") != null, "the reset confirmation");
            Host.Press("BtnOK");
            game.Until(InGame, "the episode after the reset");
            // The server must have recorded at least one call with this id by the time the second
            // new game is playing.
            lock (game.Server) Assert.Contains(game.Server.Calls, c => (string)c["id"] == "050006");
        }

        [Fact]
        public void ResumeOnTheMenuAfterAnHourReloadsTheLoginScene()
        {
            using var game = StartAtMenu();
            var menu = Menu;
            Host.ApplicationPause(true);
            // Moves the last login back 3601 seconds while paused, so the resume sees just over an
            // hour gone.
            UserDataManager.Instance.UserLocal.LastLoginAt -= 3601;
            Host.ApplicationPause(false);
            // A different IndividualScreen instance shows that the scene was reloaded, not just
            // the same menu left in place.
            game.Until(() => Menu != menu && Screen() == "MainMenu", "the main menu after a new login");
            // Two calls with this id, the same one the second-login wait counts in the calls
            // tests.
            lock (game.Server) Assert.Equal(2, game.Server.Calls.Count(c => (string)c["id"] == "010001"));
        }
    }
}
