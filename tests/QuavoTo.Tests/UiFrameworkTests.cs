/*
 * Checks the UI framework on MainScene: modals stacking over one another and handing back data on
 * close, the message modal's callbacks, a project's localized prefab paths, and the window
 * history. AtMainScene builds a Game with start set to false, loads GlobalScene with a drama
 * marked as played before, and waits until UIManager has an active screen. Shown counts an object
 * together with its same-named siblings, so a list built twice reads as more than 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuavoTo.Tests
{
    public class UiFrameworkTests
    {
        // a later run (a drama played before): the start logs in and opens MainScene
        static Game AtMainScene()
        {
            var game = new Game(start: false);
            SceneManager.LoadScene("GlobalScene");
            UserDataManager.Instance.UserLocal.LastPlayedDramaId = 1;
            game.Until(() => UIManager.IsInstantiated() && UIManager.GetActiveScreen() != null, "the main scene");
            return game;
        }

        /// <summary>
        /// Finds one object by name and counts how many children of its parent share that name.
        /// </summary>
        static int Shown(string name) => Host.Find(name).transform.parent.Cast<Transform>().Count(t => t.name == name);

        [Fact]
        public void ModalShowsItsDataAModalOnTopHidesItAndClosingResumesIt()
        {
            using var game = AtMainScene();
            IDictionary<string, object> closed = null;
            // The callback receives the modal's dictionary when it closes, so closed stays null
            // until then.
            GlobalSceneManager.ShowModal<ModalUserSetting>(ModalName.MODAL_USER_SETTING, new Dictionary<string, object>(), d => closed = d);
            game.Until(() => Host.ScreenText().Contains("ID : QVT-0001"), "the user's id");
            Assert.Equal(1, Shown("SettingItem(Clone)"));
            // The modal covers the menu, so pressing BtnPlay behind it fails.
            Assert.False(Host.Press("BtnPlay"));

            Assert.True(Host.Press("SettingItem(Clone)"));
            // Pressing the setting copies the user id to the clipboard, and the confirm modal
            // takes the setting modal's place in the scene.
            game.Until(() => Host.ScreenText().Contains("User ID copied."), "the confirm modal");
            Assert.Equal("QVT-0001", Host.Clipboard);
            Assert.Null(Host.Find("ModalUserSetting(Clone)"));

            Assert.True(Host.Press("BtnOK"));
            Host.Frame();
            // OK brings the setting modal back with one setting item and without running its close
            // callback.
            Assert.NotNull(Host.Find("ModalUserSetting(Clone)"));
            Assert.Equal(1, Shown("SettingItem(Clone)"));
            Assert.Null(closed);

            Assert.True(Host.Press("BtnClose"));
            Host.Frame();
            Assert.NotNull(closed);
            Assert.Null(Host.Find("ModalUserSetting(Clone)"));
            // After the last modal closes, the main Canvas's group takes raycasts again.
            Assert.True(Host.Find("Canvas").GetComponent<CanvasGroup>().blocksRaycasts);
        }

        [Fact]
        public void AProjectsLocalizedViewsOverrideOnlyForTheirLanguage()
        {
            // resourcesList is swapped by reflection for a single ja-localized entry and set back
            // to null afterwards.
            var list = typeof(PrefabManager).GetField("resourcesList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            list.SetValue(null, new List<PrefabManager.ResFile> { new PrefabManager.ResFile { fileName = "ModalMessage", filePath = "Custom/p/localized/ja/ModalMessage" } });
            var old = ModalName.MODAL_MESSAGE;
            PrefabManager.ConfigurePrefabs("p");
            var common = ModalName.MODAL_MESSAGE;
            PrefabManager.ConfigurePrefabs("p", "ja");
            (var ja, ModalName.MODAL_MESSAGE) = (ModalName.MODAL_MESSAGE, old);
            list.SetValue(null, null);
            // Configured for project p with no language the path stays unchanged; with ja it takes
            // the localized entry's path.
            Assert.Equal((old, "Custom/p/localized/ja/ModalMessage"), (common, ja));
        }

        [Fact]
        public void MessageModalRunsOnlyTheCallbackOfTheButtonPressed()
        {
            using var game = AtMainScene();
            var ran = new List<string>();
            UIManager.ShowModal(ModalName.MODAL_MESSAGE, new Dictionary<string, object> { { "message", "Only ok" } });
            Host.Frame();
            Assert.Contains("Only ok", Host.ScreenText());
            // A message shown without callbacks has no cancel button.
            Assert.Null(Host.Find("ModalMessage(Clone)/cancel"));
            Host.Press("BtnOK");
            Host.Frame();

            UIManager.ShowMessageModal("Sure?", () => ran.Add("ok"), () => ran.Add("cancel"));
            Host.Frame();
            Assert.NotNull(Host.Find("ModalMessage(Clone)/cancel"));
            // Pressing block dismisses the modal through its cancel callback; the second modal's
            // OK runs only ok, so the list reads cancel, then ok.
            Host.Press("block");
            UIManager.ShowMessageModal("Sure?", () => ran.Add("ok"), () => ran.Add("cancel"));
            Host.Frame();
            Host.Press("BtnOK");
            Assert.Equal(new[] { "cancel", "ok" }, ran);
        }

        [Fact]
        public void WindowsWalkBackThroughTheirHistoryAndAScreenChangeClearsIt()
        {
            using var game = AtMainScene();
            var menu = UIManager.GetActiveScreen();
            // Opening the drama page and then its last episode puts two windows in the history.
            UIManager.OpenDramaPage(1);
            UIManager.OpenEpisodePage(MasterDataManager.Instance.GetDramaMasterData(1).EpisodeList.Last().EpisodeId);
            Assert.Equal("EpisodePageWindow(Clone)", UIManager.GetActiveWindow().name);
            Assert.NotNull(Host.Find("EpisodePageHeader(Clone)/BtnBack"));

            Assert.True(Host.Press("BtnBack"));
            // Back returns to the product page window, and a second Back leaves no window on top
            // of the original screen.
            Assert.Same(UIManager.FindWindow(WindowName.PRODUCT_PAGE), UIManager.GetActiveWindow());
            game.Until(() => Host.ScreenText().Contains("The Sample Drama"), "the drama page again");
            Assert.NotNull(Host.Find("ProductPageHeader(Clone)/BtnBack"));

            Assert.True(Host.Press("BtnBack"));
            Assert.Null(UIManager.GetActiveWindow());
            Assert.Same(menu, UIManager.GetActiveScreen());
            Assert.Null(Host.Find("BtnBack"));

            UIManager.OpenDramaPage(1);
            // BtnTop changes the screen, which clears the history: the menu screen is hidden, no
            // window is active, and OnBackWindow stays on TopScreen.
            Assert.True(Host.Press("BtnTop"));
            Assert.Equal("TopScreen(Clone)", UIManager.GetActiveScreen().name);
            Assert.Null(UIManager.GetActiveWindow());
            Assert.False(menu.gameObject.activeSelf);
            UIManager.OnBackWindow();
            Assert.Equal("TopScreen(Clone)", UIManager.GetActiveScreen().name);
        }
    }
}
