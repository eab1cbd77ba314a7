/*
 * End-to-end UI tests that drive the app's pages, modals and settings through a simulated host and
 * a fake API server. Each test builds a `Game`, reaches a starting state (a deep link, or a
 * prologue ready to play), then presses, types and drags by object name. After each step the test
 * waits, through `game.Until`, for a condition on the UI, the recorded server calls or the saved
 * data. The server's user record, recorded calls and the host's opened URLs, clipboard and debug
 * flag are read and written directly to seed state and check outcomes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
    public class PagesTests
    {
        // A new user opens the app from a link: the main scene opens and runs it.
        static Game Linked(string link)
        {
            // The scheme is prepended here, so callers pass only the path and query. The wait ends
            // once the UI manager exists and a screen is active, which is the point where later
            // presses can find buttons.
            var game = new Game();
            DeeplinksManager.Instance.ParseLink("quavoto://" + link);
            game.Until(() => UIManager.IsInstantiated() && UIManager.GetActiveScreen() != null, "the main scene");
            return game;
        }

        static GameManager Gm => GameManager.Instance;

        // A new user's first run, its prologue ready (the nickname known, so the story doesn't ask for one).
        static Game InPrologue()
        {
            var game = new Game();
            // Seeding a nickname on the server user lets the story skip its name prompt. Without
            // it the prologue stops at the "Enter your name" step, as the product-setting test
            // relies on.
            game.Server.User.Nicknames[1] = "Kai";
            game.Until(() => Gm?.ActiveThread?.IsReadyToPlay == true, "the prologue");
            return game;
        }

        /// <summary>
        /// A missing window and an inactive one both give false, because the null-conditional chain
        /// yields null and the comparison with true fails.
        /// </summary>
        static bool Open(string window) => UIManager.FindWindow(window)?.gameObject.activeSelf == true;

        /// <summary>
        /// `Host.Press` is retried on every wait step until it reports success, so a button that
        /// appears only after a load or animation is still reached. A button that never appears
        /// makes the wait fail with the button's name.
        /// </summary>
        static void Press(Game game, string name) => game.Until(() => Host.Press(name), "button " + name);

        /// <summary>
        /// The check is a substring match against all text currently on screen, so a longer label
        /// containing the text also satisfies it.
        /// </summary>
        static void See(Game game, string text) => game.Until(() => Host.ScreenText().Contains(text), text);

        [Fact]
        public void DeepLinksOpenTheDramaPageThenTheEpisodePage()
        {
            // The episode link opens the episode page without the drama page in front. The first
            // back reveals the drama page's texts, and the second back leaves no window open.
            using (var game = Linked("episode?drama_id=1&episode_id=2"))
            {
                game.Until(() => Open(WindowName.EPISODE_PAGE), "the episode page");
                Assert.False(Open(WindowName.PRODUCT_PAGE));
                Press(game, "BtnBack");
                See(game, "Episode 1: The Shop");
                See(game, "The Sample Drama");
                Press(game, "BtnBack");
                game.Until(() => UIManager.GetActiveWindow() == null, "the screen");
            }
            using (var game = Linked("drama?id=99"))
            {
                // Static `object.Equals` compares the value from `GetValueOrDefault`, so calls
                // without a drama_id give null and simply don't match. Id 99 has no master data
                // here; the test only checks that it was requested and that no window remains
                // afterwards.
                game.Until(() => game.Server.Calls.Any(c => Equals(c.GetValueOrDefault("drama_id"), "99")), "the drama's request");
                game.Until(() => UIManager.GetActiveWindow() == null, "the way back");
            }
        }

        [Fact]
        public void DramaPageStartsThePrologueAndSwipesBack()
        {
            using var game = Linked("drama?id=1");
            See(game, "Prologue");
            // The episode list items are instantiated clones; the first one carries the "Prologue"
            // label checked just above.
            Press(game, "EpisodeItem(Clone)");
            game.Until(() => Open(WindowName.EPISODE_PAGE), "the episode page");
            Press(game, "BtnBack");
            game.Until(() => Open(WindowName.PRODUCT_PAGE), "the drama page again");
            // A 300-pixel horizontal drag on the drama page window counts as a swipe back. `Drag`
            // returns false if the window can't be found, which fails the assert before the wait.
            Assert.True(Host.Drag("ProductPageWindow(Clone)", new Vector2(300, 0)));
            game.Until(() => UIManager.GetActiveWindow() == null, "the swipe back");
            // The drama page is reopened through the UI manager rather than a link, so the start
            // button pressed next belongs to a fresh page.
            UIManager.OpenDramaPage(1);
            Press(game, "StartButton");
            game.Until(() => GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData?.EpisodeId == 1, "the prologue");
        }

        [Fact]
        public void SearchListsTheServersDramasAndFooterTabsSwitchScreens()
        {
            using var game = Linked("drama?id=1");
            Press(game, "BtnTop");
            game.Until(() => UIManager.GetActiveScreen()?.name.StartsWith("TopScreen") == true, "the top screen");
            Press(game, "BtnSearch");
            // One frame lets the search screen build its input field before typing starts.
            Host.Frame();
            // Both texts are typed while the test holds the server object's lock. The wait below
            // then requires a search call carrying "rainy", the last text, rather than only the
            // first keyword.
            lock (game.Server)
            {
                // typing on while the first search is still unanswered
                Assert.True(Host.Type("InputField", "rain"));
                Host.RunFor(0.5f);
                Host.Type("InputField", "rainy");
                Host.RunFor(0.5f);
            }
            game.Until(() => game.Server.Calls.Any(c => (string)c["id"] == "020005" && (string)c["keyword"] == "rainy"), "the last text's search");
            // The full path limits the match to result items inside the search screen's scroll
            // content. Group items on other screens are not counted.
            game.Until(() => Host.Find("SearchScreen(Clone)/ScrollView/Content/DramaGroupItem(Clone)") != null, "the search result");
            Press(game, "DramaGroupItem(Clone)");
            game.Until(() => Open(WindowName.PRODUCT_PAGE), "the drama page");
            Press(game, "BtnBack");
            // Two backs are needed: the first closes the drama page and the second leaves the
            // search screen for the top screen.
            Press(game, "BtnBack");
            game.Until(() => UIManager.GetActiveScreen()?.name.StartsWith("TopScreen") == true, "back to the top screen");
            Press(game, "BtnMypage");
            game.Until(() => UIManager.GetActiveScreen()?.name.StartsWith("MyPageScreen") == true, "my page");
            Press(game, "BtnShop");
            game.Until(() => UIManager.GetActiveScreen()?.name.StartsWith("ShopScreen") == true, "the shop screen");
            Press(game, "BtnSetting");
            game.Until(() => Host.Find("TermsItem(Clone)") != null, "the settings");
        }

        [Fact]
        public void ProductSettingResetsTheProgressDeletesTheDataAndKeepsTheToggle()
        {
            using var game = Linked("drama?id=1");
            // No nickname is seeded here, so starting the story stops at the name prompt. That
            // gives a started episode whose progress the settings can later reset.
            Press(game, "StartButton");
            See(game, "Enter your name");
            DeeplinksManager.Instance.ParseLink("quavoto://drama?id=1");
            // Reopening the drama page and ending the game leaves a backup for drama 1, episode 1,
            // slot 1. The page then offers "Resume".
            GameManager.Instance.EndGame();
            See(game, "Resume");
            Assert.True(GameManager.Instance.ExistsBackupData(1, 1, 1));
            Press(game, "ProductPageWindow(Clone)/BtnSetting");
            Press(game, "DownloadAllItem(Clone)/Toggle");
            // The local data is reloaded from storage before checking, so the assert shows that
            // the toggle was written out and not just changed in memory.
            UserDataManager.Instance.LoadUserLocalData();
            Assert.True(UserDataManager.Instance.UserLocal.IsDownloadFirst(1));

            See(game, "Replay the prologue");
            Press(game, "ResetItem(Clone)");
            See(game, "Reset this episode's progress?");
            Press(game, "BtnOK");
            // Reset has to clear progress in three places: the local save, the server's save under
            // the same key, and the local backup.
            game.Until(() => !GameManager.Instance.ExistsSaveData(1, 1, 1), "the save deleted");
            Assert.False(game.Server.User.Saves.ContainsKey((1, 1, 1)));
            Assert.False(GameManager.Instance.ExistsBackupData(1, 1, 1));

            See(game, "Delete data");
            Press(game, "DeleteItem(Clone)");
            See(game, "Delete this story's data?");
            Press(game, "BtnOK");
            game.Until(() => !GameManager.ExistAssets("com.example.quavoto.sample"), "the data deleted");
            // After deletion the settings rebuild themselves: the delete row disappears and the
            // download toggle row returns.
            game.Until(() => Host.Find("DeleteItem(Clone)") == null && Host.Find("DownloadAllItem(Clone)") != null, "the settings reloaded");
            Press(game, "BtnClose");
            See(game, "Prologue");
        }

        [Fact]
        public void EpisodeSettingResetsThatEpisodeOnly()
        {
            using var game = new Game();
            // Progress for episode 2 exists only on the server. The episode settings therefore
            // have a save to reset without playing the episode first.
            game.Server.User.Saves[(1, 2, 1)] = new ApiServer.Save { DramaId = 1, EpisodeId = 2, StoryId = 2, SaveSlot = 1, ChapterId = 1, CommandId = 5, MaxChapter = 1 };
            DeeplinksManager.Instance.ParseLink("quavoto://drama?id=1");
            See(game, "Episode 1: The Shop");
            var drama = MasterDataManager.Instance.GetDramaMasterData(1);
            // The modal is opened directly with the drama and its second listed episode. This
            // matches the episode 2 save seeded above.
            UIManager.ShowModal("Prefabs/Modals/ModalEpisodeSetting", new Dictionary<string, object> { ["DramaMasterData"] = drama, ["EpisodeMasterData"] = drama.EpisodeList[1] });
            See(game, "Reset episode");
            // No delete row is shown yet because no asset data exists for the drama's package.
            Assert.Null(Host.Find("DeleteItem(Clone)"));
            // Creating the folder that holds the package's asset path gives the story local data.
            // The delete row checked later can then appear and remove it.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(GameManager.ToDramaAssetPath("tmp", drama.PackageName)));
            Press(game, "DownloadAllItem(Clone)/Toggle");
            Assert.True(UserDataManager.Instance.UserLocal.IsDownloadFirst(1));
            Press(game, "ResetItem(Clone)");
            See(game, "Reset this episode's progress?");
            Press(game, "BtnOK");
            // Only the episode 2 save key is checked, locally and on the server, matching the
            // test's claim that reset touches just that episode.
            game.Until(() => !GameManager.Instance.ExistsSaveData(1, 2, 1), "the save deleted");
            Assert.False(game.Server.User.Saves.ContainsKey((1, 2, 1)));
            See(game, "Delete data");
            Press(game, "DeleteItem(Clone)");
            See(game, "Delete this story's data?");
            Press(game, "BtnOK");
            game.Until(() => !GameManager.ExistAssets(drama.PackageName) && Host.Find("DownloadAllItem(Clone)") != null, "the data deleted");
        }

        [Fact]
        public void SettingsShowTheUserOpenTheLinksAndChangeTheLanguage()
        {
            using var game = Linked("drama?id=1");
            Press(game, "DefaultFooter(Clone)/BtnSetting");
            See(game, "Terms of use");
            // The debug row appears only when the host reports a debug build, which is false
            // outside the debug tests below.
            Assert.DoesNotContain("Debug Options", Host.ScreenText());
            // The rows are pressed in this order, and the assert below compares the opened URLs in
            // the same order. Reordering either side breaks it. The support link carries the
            // user's id as a query value.
            foreach (var row in new[] { "Facebook", "Instagram", "Terms", "PrivacyPolicy", "Contact" }) Press(game, row + "Item(Clone)");
            Assert.Equal(new[] { "https://www.facebook.com/examplestudio", "https://www.instagram.com/examplestudio", "https://www.studio.example/ja/terms",
                "https://www.studio.example/en/privacy-poilicy", "https://support.studio.example/?user_id=QVT-0001" }, Host.OpenedUrls);

            Press(game, "UserSettingItem(Clone)");
            See(game, "ID : QVT-0001");
            Press(game, "SettingItem(Clone)");
            // Pressing the user id row copies it to the host clipboard and shows a confirmation
            // modal, which the OK press then dismisses.
            See(game, "User ID copied.");
            Assert.Equal("QVT-0001", Host.Clipboard);
            Press(game, "BtnOK");
            Press(game, "ModalUserSetting(Clone)/BtnClose");

            Press(game, "LanguageItem(Clone)");
            See(game, "日本語");
            Press(game, "SettingItem(Clone)");
            // Changing the language reloads the scene that sends requests with id 010001. The test
            // waits for the second such call, after the one from the initial load.
            game.Until(() => game.Server.Calls.Count(c => (string)c["id"] == "010001") == 2, "the login scene reloaded");
            Assert.Equal(2, game.Server.User.Lang);
            // The master texts are reloaded for the new language, so the same key now returns the
            // Japanese text.
            Assert.Equal("利用規約", MasterDataManager.Instance.I18N("TERMS_TITLE"));
        }

        [Fact]
        public void LanguageIndividualSelectsTheDropdownsLanguageAndCallsBackOnClose()
        {
            using var game = Linked("drama?id=1");
            bool closed = false;
            // The close callback is optional. This call passes one, and the later `Show()` call
            // passes none.
            ModalLanguageIndividual.Show(() => closed = true);
            See(game, "[Dropdown] Dropdown: English");
            Press(game, "BtnClose");
            // Both conditions are needed: the callback ran, and the modal's dropdown has left the
            // scene.
            game.Until(() => closed && Host.Find("Dropdown") == null, "the close callback");
            ModalLanguageIndividual.Show();
            // `SetDropdown` is retried until the dropdown exists. Index 1 selects the language the
            // server then records as 2.
            game.Until(() => Host.SetDropdown("Dropdown", 1), "the dropdown");
            Press(game, "BtnSelect");
            game.Until(() => game.Server.Calls.Count(c => (string)c["id"] == "010001") == 2, "the login scene reloaded");
            Assert.Equal((2, "利用規約"), (game.Server.User.Lang, MasterDataManager.Instance.I18N("TERMS_TITLE")));
        }

        [Fact]
        public void NewsLoadsThePageOpensANoticeFromItAndClosesOnOk()
        {
            using var game = Linked("drama?id=1");
            UIManager.OpenNews();
            game.Until(() => Host.Find("WebView") != null, "the news");
            var view = Host.Find("WebView").GetComponent<WebViewObject>();
            Assert.Equal(("http://google.co.jp/", true), (view.Url, view.Visible));
            // A page message of the form "openNotice:<id>" hides the view right away. Once loaded,
            // it shows the notice page whose URL path contains that id, here 7.
            WebViewObject.DeliverMessageFromPage("openNotice:7");
            Assert.False(view.Visible);
            game.Until(() => view.Visible, "the notice shown");
            Assert.Equal("http://localhost:8000/newscont/7/content.html", view.Url);
            Press(game, "BtnOK");
            game.Until(() => Host.Find("WebView") == null, "the news closed");
        }

        [Fact]
        public void DebugOptionsDeleteTheCacheOpenTheWebViewAndGrantNothingTheServerRefuses()
        {
            // The debug flag is host-wide state, so the finally block resets it even when an
            // assert fails. Otherwise it would leak into tests that expect no debug options.
            Host.IsDebugBuild = true;
            try
            {
                using var game = Linked("drama?id=1");
                // This save exists only on the server. "Init Flag" at the end is checked to remove
                // it.
                game.Server.User.Saves[(1, 2, 1)] = new ApiServer.Save { DramaId = 1, EpisodeId = 2, SaveSlot = 1, ChapterId = 1, MaxChapter = 1 };
                Press(game, "DefaultFooter(Clone)/BtnSetting");
                Press(game, "Debug Options");
                // The cached i18n master for language 1 must exist beforehand, so its absence
                // after "Delete Cache Files" proves the cache was deleted.
                Assert.True(System.IO.File.Exists(MasterDataManager.ToI18nMasterPath(1)));
                Press(game, "Delete Cache Files");
                game.Until(() => !System.IO.File.Exists(MasterDataManager.ToI18nMasterPath(1)) && Host.Find("ModalLoading(Clone)") == null, "the cache deleted");

                Press(game, "Ruby付与");
                game.Until(() => Host.Type("m_inputField", "many"), "the input");
                // With non-numeric input the OK button can't be pressed, so `Press` returns false
                // without waiting.
                Assert.False(Host.Press("m_okButton"));
                Host.Type("m_inputField", "5");
                Press(game, "m_okButton");
                // The grant request carries asset id 2 and the typed count 5 as strings.
                game.Until(() => game.Server.Calls.Any(c => (string)c["id"] == "012003" && (string)c["asset_id"] == "2" && (string)c["asset_num"] == "5"), "the grant request");
                game.Until(() => Host.Find("ModalLoading(Clone)") == null, "the grant's answer");
                // Both the server's user and the client status still show 0 rubies. The client did
                // not add the amount on its own after the request.
                Assert.Equal((0, 0), (game.Server.User.Ruby, UserDataManager.Instance.UserStatus.Ruby));

                Press(game, "Init Assets");
                // "Init Assets" zeroes the ticket count. The wait also needs the loading modal
                // gone, so later presses aren't blocked by it.
                game.Until(() => UserDataManager.Instance.UserStatus.TicketNum == 0 && Host.Find("ModalLoading(Clone)") == null, "the assets reset");
                Press(game, "Open Web View");
                game.Until(() => Host.Find("WebView") != null, "the web view");
                Press(game, "BtnOK");
                Press(game, "Init Flag");
                game.Until(() => game.Server.Calls.Count(c => (string)c["id"] == "010001") == 2, "the login scene reloaded");
                Assert.False(game.Server.User.Saves.ContainsKey((1, 2, 1)));
            }
            finally { Host.IsDebugBuild = false; }
        }

        [Fact]
        public void DebugDevServerToggleIsKeptAndReloadsTheLogin()
        {
            Host.IsDebugBuild = true;
            try
            {
                using var game = Linked("drama?id=1");
                Press(game, "DefaultFooter(Clone)/BtnSetting");
                Press(game, "Debug Options");
                See(game, "use Dev Server:");
                Press(game, "SettingItemToggle(Clone)/Toggle");
                game.Until(() => game.Server.Calls.Count(c => (string)c["id"] == "010001") == 2, "the login scene reloaded");
                // Reloading local data from storage shows that the dev-server choice was saved
                // before the login scene reloaded.
                UserDataManager.Instance.LoadUserLocalData();
                Assert.True(UserDataManager.Instance.UseDev);
            }
            finally { Host.IsDebugBuild = false; }
        }

        [Fact]
        public void PrologueEndOffersTheMainStoryEpisodesAndAThumbnailStartsOne()
        {
            using var game = InPrologue();
            // One and a half simulated seconds let the prologue's opening commands run before the
            // chapter is ended directly.
            Host.RunFor(1.5f);
            Gm.EndChapter();
            See(game, "You got");
            Press(game, "BtnOK");
            See(game, "The prologue is over. Choose an episode.");
            Press(game, "BtnOK");
            game.Until(() => Host.Find("EpisodeSelectThumbnail(Clone)") != null, "the episode select");
            // Exactly one episode thumbnail is offered after the prologue.
            Assert.Single(Host.Find("ModalEpisodeSelect(Clone)").GetComponentsInChildren<EpisodeSelectThumbnail>());
            Press(game, "EpisodeSelectThumbnail(Clone)");
            game.Until(() => Gm.LoadedSaveData.EpisodeId == 2 && Gm.ActiveThread?.IsReadyToPlay == true, "episode 1");
            // The server has no save for the prologue's key after the new episode starts.
            Assert.False(game.Server.User.Saves.ContainsKey((1, 1, 1)));
        }

        [Fact]
        public void ReviewAfterTheLastChapterSetsTheStarsSubmitsAndRunsTheCallerOnClose()
        {
            using var game = InPrologue();
            // The seeded save sits at chapter 2 with a maximum of 2, so ending the chapter
            // finishes the episode and the review modal follows the reward.
            game.Server.User.Saves[(1, 2, 1)] = new ApiServer.Save { DramaId = 1, EpisodeId = 2, StoryId = 2, SaveSlot = 1, ChapterId = 2, CommandId = 1, MaxChapter = 2 };
            Gm.RequestGameStart(1, 2, 1);
            game.Until(() => Gm.LoadedSaveData.EpisodeId == 2 && Gm.ActiveThread?.IsReadyToPlay == true, "the last chapter");
            Host.RunFor(1.5f);
            Gm.EndChapter();
            See(game, "You got");
            Press(game, "BtnOK");
            game.Until(() => Host.Find("Star3") != null, "the review");
            // the view's star art is blank: a marker sprite tells the pressed one apart
            var on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            // Reflection writes the modal's non-public `pressedSprite` field. The star images can
            // then be told apart by reference equality with the marker sprite.
            typeof(ModalReview).GetField("pressedSprite", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Host.Find("ModalReview(Clone)").GetComponent<ModalReview>(), on);
            Press(game, "Star3");
            // Pressing the third star marks stars 1 to 3 and leaves 4 and 5 unmarked.
            Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(1, 5).Select(i => Host.Find("Star" + i).GetComponent<UnityEngine.UI.Image>().sprite == on));
            Press(game, "BtnSubmit");
            See(game, "Thank you for your review!");
            Press(game, "BtnOK");
            game.Until(() => !Gm.IsInGame && UIManager.IsInstantiated(), "the caller's end of the game");
            Assert.Contains(game.Server.Calls, c => (string)c["id"] == "011002" && ((string)c["json"]).Contains("\"star\":3"));
            // A 3-star review is sent to the server with "star":3 in its JSON, but it doesn't mark
            // the user as reviewed locally.
            Assert.False(UserDataManager.Instance.UserLocal.IsReviewed);

            int closed = 0;
            UIManager.ShowModal(ModalName.MODAL_REVIEW, null, _ => closed++);
            // Cancel still runs the close callback, so `closed` reaches 1 here and 2 after the
            // 5-star submit.
            Press(game, "BtnCancel");
            UIManager.ShowModal(ModalName.MODAL_REVIEW, null, _ => closed++);
            Press(game, "Star5");
            Press(game, "BtnSubmit");
            // A 5-star submit opens the store page and sets `IsReviewed`, unlike the 3-star one
            // above.
            game.Until(() => Host.OpenedUrls.Contains("https://store.example/apps/com.example.quavoto.sample"), "the store page");
            Assert.Equal((2, true), (closed, UserDataManager.Instance.UserLocal.IsReviewed));

            // weekly, and once reviewed not again until 63 days have passed
            var local = UserDataManager.Instance.UserLocal;
            Assert.False(ModalReview.IsOpenPopup());
            // Moving the last popup time 8 days back passes the weekly interval. The popup stays
            // off while `IsReviewed` is true and opens once it is cleared.
            local.LastPopupReviewAt -= 8 * 86400;
            Assert.False(ModalReview.IsOpenPopup());
            local.IsReviewed = false;
            Assert.True(ModalReview.IsOpenPopup());
            local.IsReviewed = true;
            // Another 56 days makes 64 in total, past 63 days, so even a reviewed user gets the
            // popup again.
            local.LastPopupReviewAt -= 56 * 86400;
            Assert.True(ModalReview.IsOpenPopup());
        }

        [Fact]
        public void SurveyCommandListsItsItemsRatesThemAndReportsTheAnswer()
        {
            using var game = InPrologue();
            // The survey command takes a title, a description and a comma-separated list of item
            // keys. Each key becomes a rateable row; the "music" key is shown as "Music".
            CommonModule.Instance.ApplyCommandToState("survey", new List<string> { "Your opinion", "How was it?", "story,music" }, null, null);
            See(game, "Music");
            Assert.Contains("Your opinion", Host.ScreenText());
            Press(game, "story");
            Press(game, "BtnOk");
            game.Until(() => game.Server.Calls.Any(c => (string)c["id"] == "011003"), "the answer");
            var answer = game.Server.Calls.Last(c => (string)c["id"] == "011003");
            // Drama and episode ids come from the running prologue (1, 1). With the "story" row
            // pressed, story is sent as 4 and the unpressed music as 0; the description goes as
            // "desc".
            Assert.Equal(("1", "1", "4", "0", "How was it?"), ((string)answer["drama_id"], (string)answer["episode_id"], (string)answer["story"], (string)answer["music"], (string)answer["desc"]));

            bool? rated = null;
            // The callback receives true when the survey is confirmed and false when it is
            // cancelled. Both outcomes are checked below.
            ModalSurvey.Show("Again", "Once more", "story", ok => rated = ok);
            See(game, "Once more");
            Press(game, "BtnOk");
            game.Until(() => rated == true, "rated");
            ModalSurvey.Show("Again", "Once more", "story", ok => rated = ok);
            See(game, "Once more");
            Press(game, "BtnCancel");
            game.Until(() => rated == false, "not rated");
        }

        [Fact]
        public void RecommendedDramasStartTheirPrologueAndTheRecommendModalCloses()
        {
            using var game = Linked("drama?id=1");
            Assert.Equal("The Sample Drama", MasterDataManager.Instance.RecommendDramaList.Single().Title);
            var modal = ModalDramaRecommend.Show();
            modal.Load(MasterDataManager.Instance.RecommendDramaList);
            // The single-item row stays inactive for this one-drama list.
            Assert.False(modal.RowSingle.gameObject.activeSelf);
            Press(game, "block");
            game.Until(() => Host.Find("ModalDramaRecommend(Clone)") == null, "the recommend modal closed");

            // The tutorial window is instantiated from its prefab directly, outside the UI
            // manager's window stack.
            var window = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Windows/TutorialRecommendPageWindow"));
            See(game, "The Sample Drama");
            window.GetComponent<TutorialRecommendPageWindow>().Resume();
            // One frame after `Resume` lets the window fill its thumbnails before they are
            // counted.
            Host.Frame();
            Assert.Single(window.GetComponentsInChildren<TutorialThumbnailItem>());
            Press(game, "TutorialThumbnail(Clone)");
            game.Until(() => Gm.IsInGame && Gm.LoadedSaveData?.EpisodeId == 1, "the prologue");
            // Starting from the tutorial thumbnail logs an event whose JSON contains
            // TUTORIAL_RECOMMEND.
            Assert.Contains(game.Server.Calls, c => (string)c["id"] == "011002" && ((string)c["json"]).Contains("TUTORIAL_RECOMMEND"));
        }

        [Fact]
        public void PrizesShowTheirMessageAndDramaGroupBannersOpenTheirPages()
        {
            using var game = Linked("drama?id=1");
            bool ok = false;
            // The OK callback is passed as an `Action` under the "cbOk" key. The wait below
            // requires both that it ran and that the modal closed.
            UIManager.ShowModal("Prefabs/Modals/ModalRubyPrize", new Dictionary<string, object> { ["title"] = "Gift", ["message"] = "You got 5 rubies!", ["cbOk"] = (System.Action)(() => ok = true) });
            See(game, "You got 5 rubies!");
            Press(game, "BtnOK");
            game.Until(() => ok && Host.Find("ModalRubyPrize(Clone)") == null, "the prize closed");
            UIManager.ShowModal("Prefabs/Modals/ModalTicketPrize");
            // The ticket prize must end up beside the modal root, sharing its parent.
            game.Until(() => Host.Find("ModalTicketPrize(Clone)")?.transform.parent == UIManager.Instance.m_ModalObj.parent, "the ticket prize over the canvas");
            Press(game, "ModalTicketPrize(Clone)/BtnClose");
            game.Until(() => Host.Find("ModalTicketPrize(Clone)") == null, "the ticket prize closed");

            var group = new DramaGroupData { Name = "QUAVOTO_TITLE" };
            // Each banner is a dictionary of drama id, episode id and thumbnail type. This one has
            // episode id 0; the next points at episode 2.
            group.BannerList.Add(new Dictionary<string, int> { ["drama_id"] = 1, ["episode_id"] = 0, ["thumbnail_type_id"] = 4 });
            group.BannerList.Add(new Dictionary<string, int> { ["drama_id"] = 1, ["episode_id"] = 2, ["thumbnail_type_id"] = 2 });
            Press(game, "BtnTop");
            // The group item is loaded straight onto the active top screen with the hand-built
            // group data, without a server call.
            GNUIManager.LoadUIBase("Items/DramaGroup", UIManager.GetActiveScreen().transform, new Dictionary<string, object> { ["DramaGroupData"] = group });
            See(game, "My stories");
            Press(game, "DramaHorizontalGroupItem(Clone)");
            game.Until(() => Open(WindowName.EPISODE_PAGE), "the episode page");
            Press(game, "BtnBack");
            game.Until(() => Open(WindowName.PRODUCT_PAGE), "its drama page");
            Press(game, "BtnBack");
            // After the two backs the group's vertical item is pressed, and it opens the drama
            // page directly.
            Press(game, "DramaGroupItem(Clone)");
            game.Until(() => Open(WindowName.PRODUCT_PAGE), "the drama page");
        }

        [Fact]
        public void NotificationsReachTheDeviceAndFacebooksAnswersAreLogged()
        {
            using var game = Linked("drama?id=1");
            var logs = new List<string>();
            // The handler can be called from other threads, so the list is locked on every add.
            Application.LogCallback log = (m, _, _) => { lock (logs) logs.Add(m); };
            Application.logMessageReceivedThreaded += log;
            NotificationManager.Instance.Notify("Chapter 2 is out", "QuavoTo", 60, 7);
            NotificationManager.Instance.Notify("A ticket is back", "QuavoTo", 5);
            NotificationManager.Instance.ToastNotify("Saved");
            NotificationManager.Instance.ClearNotification(7);
            // The named light color argument makes this call's color entry differ from the default
            // one checked below.
            AndroidLocalNotification.SendNotification(8, 1000, "QuavoTo", "Red", _lightColor: new Color(1, 0, 0));
            var calls = AndroidJavaObject.Calls;
            Assert.All(calls, c => Assert.Equal("com.genius.nativehelper.NotificationsController", c.ClassName));
            Assert.Equal(new[] { "SetLocalNotification", "SetLocalNotification", "ToastNotification", "ClearNotification", "SetLocalNotification" }, calls.Select(c => c.Method));
            // Delays are passed in seconds and sent in milliseconds: 60 becomes 60000 and 5
            // becomes 5000. The notification id 7 comes first.
            Assert.Equal(new object[] { 7, 60000L, "QuavoTo", "Chapter 2 is out", "#FFEB04" }, calls[0].Args.Take(5));
            Assert.Equal(new object[] { 5000L, "QuavoTo", "A ticket is back" }, calls[1].Args.Skip(1).Take(3));
            // The toast carries its text and a fixed 1500.
            Assert.Equal(new object[] { "Saved", 1500 }, calls[2].Args);
            Assert.Equal(new object[] { 7 }, calls[3].Args);
            // Element 7 of each notification call is an int array whose first entry is the light
            // color. The red `Color(1, 0, 0)` gives 0xFF0000.
            Assert.Equal((0xFF1493, 0xFF0000), (((int[])calls[0].Args[7])[0], ((int[])calls[4].Args[7])[0]));

            bool? login = null, share = null;
            FacebookManager.DoLogin(r => login = r);
            new FacebookManager().Share(r => share = r);
            // Outside a device both login and share report false through their callbacks.
            Assert.Equal((false, false), (login, share));
            var drama = MasterDataManager.Instance.GetDramaMasterData(1);
            UIManager.ShowModal("Prefabs/Modals/ModalAheadRead", new Dictionary<string, object> { ["DramaMasterData"] = drama, ["EpisodeMasterData"] = drama.EpisodeList[1] });
            Press(game, "BtnShareFacebook");
            Assert.Contains("User cancelled login", logs);
            // The share error is logged twice, once for the direct `Share` call and once for the
            // modal's Facebook button.
            Assert.Equal(2, logs.Count(l => l == "ShareLink Error: Facebook is not available here"));
            Application.logMessageReceivedThreaded -= log;
        }
    }
}
