/*
 * Plays the story engine and checks its shown lines, speakers, branching, variables, audio,
 * camera, saves and chapter flow. Start builds a Game and waits for the prologue's first line. Tap
 * advances one line and waits for the expected text. Own goes home, writes a script and a canvas
 * into the cache's assets folder and starts a one-chapter manifest that points at them. End jumps
 * to a chapter's last command and clears the bonus. Line and Cmd read the shown text and the
 * active thread's command id, and give null or 0 when there is no UI or no thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
    // The story engine's jobs, played through the start's scenes with the sample drama (or a script of the test's own).
    public class StoryTests
    {
        /// <summary>
        /// The prologue's opening line, awaited by Start and compared in several tests.
        /// </summary>
        const string First = "The rain had not stopped for three days.";
        static GameManager Gm => GameManager.Instance;
        static string Line => GameUIManager.IsInstantiated() && GameUIManager.Instance.GameText ? GameUIManager.Instance.GameText.context.text : null;
        static int Cmd => Gm.ActiveThread ? Gm.ActiveThread.CommandId : 0;
        /// <summary>
        /// Parses the group name into AudioGroup.GroupType and is true only when that channel
        /// exists and its source is playing.
        /// </summary>
        static bool Playing(string group, string channel) => AudioManager.getChannel((AudioGroup.GroupType)System.Enum.Parse(typeof(AudioGroup.GroupType), group), channel)?.source.isPlaying == true;

        // A new user's first run (it starts the prologue); with a nickname on the server the story does not ask for one.
        static Game Start(string nick = "Kai")
        {
            var game = new Game();
            // The nickname goes under key 1, the key the nickname test later reads back. With
            // null, Start returns without waiting, because the name prompt holds the first line
            // back.
            if (nick != null) game.Server.User.Nicknames[1] = nick;
            if (nick != null) game.Until(() => Line == First, "the first line");
            return game;
        }

        static void Tap(Game game, string line)
        {
            Host.Tap();
            game.Until(() => Line == line, line);
        }

        // Jumps to the chapter's last line, taps past the script's end and answers the chapter-end bonus.
        static void End(Game game, int last)
        {
            // ResumeGame restarts the thread at the given command. Waiting for WAITING makes sure
            // that line is on screen before the tap that runs past the script's end.
            Gm.ResumeGame(last);
            game.Until(() => Cmd == last && Gm.ActiveThread.STATUS == COMMAND_STATUS.WAITING, "the last line");
            Host.Tap();
            game.Until(() => Host.Find("BtnOK") != null, "the bonus");
            Host.RunFor(0.5f);
            Assert.True(Host.Press("BtnOK"));
        }

        // From home, GameManager.StartWithManifest plays a one-chapter manifest of the test's script and canvas.
        static void Own(Game game, string script, string canvas)
        {
            Assert.True(Host.Press("BtnOnHome"));
            game.Until(() => !Gm.IsInGame && Host.Find("BtnPlay") != null, "home");
            // The files go under assets/t, which matches the manifest's package 't'. The script is
            // stored as 's', the name that both the chapter's path and its asset entry use.
            var dir = Path.Combine(Host.CachePath, "assets", "t");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "s"), script);
            // The test's elements are wrapped in a 1080 by 1920 canvas with background and
            // character layers bound to cameras of the same names.
            File.WriteAllText(Path.Combine(dir, "c"), "<canvas width='1080' height='1920'><layer name='background' camera='background'/><layer name='character' camera='character'/>" + canvas + "</canvas>");
            // The chapter's canvas is given as a path under dir, while its script path 's' is
            // relative.
            Gm.StartWithManifest("<manifest package='t'><engine version='1'/><portrait available='true'/><episodes><episode id='1'><chapters><chapter id='1' path='s' canvas='" + dir + "/c'>"
                + "<assets><asset hash='s' path='s'/></assets></chapter></chapters></episode></episodes></manifest>", 1, 1, 1);
            // The new chapter first asks for a name, so the loop presses the dialog's OK button as
            // soon as it exists.
            game.Until(() => Host.Press("m_okButton"), "the name");
        }


        [Fact]
        public void StartingAnEpisodeDownloadsItsAssetsAndShowsTheFirstLine()
        {
            using var game = Start();
            var ids = game.Server.Calls.Select(c => (string)c["id"]).ToList();
            Assert.True(ids.IndexOf("050013") < ids.IndexOf("020002"));
            // The sample package's four asset files are in the cache by the time the first line
            // shows; the loading panel is hidden and its slider stands at 1.
            Assert.Equal(4, Directory.GetFiles(Path.Combine(Host.CachePath, "assets", "com.example.quavoto.sample")).Length);
            Assert.False(GameUIManager.Instance.Loading.gameObject.activeSelf);
            Assert.Equal(1f, GameUIManager.Instance.Loading.GetComponentInChildren<Slider>(true).value);
            Assert.NotNull(CanvasManager.Instance.transform.GetComponentsInChildren<SpriteRenderer>().SingleOrDefault(s => s.name == "bg"));
            Assert.True(Playing("BGM", "music"));
            // The first line is command 3, with the bg sprite present and the BGM music channel
            // playing.
            Assert.Equal(3, Cmd);
            // a fade started while a FadeTask waits on another ends that task
            var fade = GameUIManager.Instance.FadeScreen;
            bool done = false;
            IEnumerator Out() { yield return fade.FadeTask(FadeScreenUI.FADE_TYPE.OUT); done = true; }
            // Out runs as a coroutine on the GameManager, so the frames that Until runs also drive
            // the wait in FadeTask.
            Gm.StartCoroutine(Out());
            fade.Fade(FadeScreenUI.FADE_TYPE.IN);
            game.Until(() => done, "the replaced fade's task");
        }

        [Fact]
        public void ATapGoesToTheNextLineWithItsSpeakerAndThePlayersName()
        {
            using var game = Start();
            Host.RunFor(1);
            Assert.Equal(First, Line);
            // The narrator's line shows no speaker box, while the next line shows Mina as the
            // speaker and the player's name filled in.
            Assert.False(GameUIManager.Instance.GameText.transform.Find("SpeakerBox").gameObject.activeSelf);
            Tap(game, "Oh, you're finally awake, Kai.");
            Assert.Equal("Mina", GameUIManager.Instance.GameText.transform.Find("SpeakerBox/SpeakerName").GetComponent<Text>().text.Trim());
            Assert.Equal(4, Cmd);
            // While the menu is open a tap does not advance the story: the command is still 4
            // after a second.
            Assert.True(Host.Press("BtnOnMenu"));
            Host.Tap();
            Host.RunFor(1);
            Assert.Equal(4, Cmd);
        }

        [Fact]
        public void AChoiceRunsThePickedBranchRetryAsksAgainAndObjectsAreChosenByClicking()
        {
            using var game = Start();
            // The script adds boxes a and b at (540, 960) and (800, 960) and asks a choice by
            // objects. It then asks a plain choice whose first option retries, followed by the
            // line End.
            Own(game, "canvas_add(a, box, 540, 960)\ncanvas_add(b, box, 800, 960)\nPick one.\nchoice objects\noption a\nPicked a.\noption b\nPicked b.\nendchoice\n"
                + "choice\noption Again\nretry\noption Done\nendchoice\nEnd.", "<image id='box' type='character' w='200' h='200'/>");
            game.Until(() => Line == "Pick one.", "the first line");
            Host.Tap();
            Host.RunFor(0.5f);
            // A tap at (540, 1500) picks neither box, so the line and command 4 stay; the tap at
            // (800, 1000), near b, runs b's branch.
            Host.Tap(new Vector2(540, 1500));
            Host.RunFor(0.5f);
            Assert.Equal(("Pick one.", 4), (Line, Cmd));
            Host.Tap(new Vector2(800, 1000));
            game.Until(() => Line == "Picked b.", "the clicked object's branch");
            Host.Tap();
            // Option1 is the retry, which asks the question again, and Option2 then ends it. Both
            // choices are sent to the server as calls with id 011001.
            game.Until(() => Host.Press("Option1"), "the question");
            Host.RunFor(0.5f);
            Assert.True(Host.Press("Option2"));
            game.Until(() => Line == "End.", "the branch after retry");
            game.Until(() => { lock (game.Server) return game.Server.Calls.Count(c => (string)c["id"] == "011001") == 2; }, "both choices logged");
        }

        [Fact]
        public void SetAndIfFollowTheSavesVariablesWhichGoToTheServer()
        {
            using var game = Start();
            Tap(game, "Oh, you're finally awake, Kai.");
            Host.Tap();
            // Option2 takes the prologue's second branch, which sets the save's variable asked.
            game.Until(() => Host.Find("Option2") != null, "the question");
            Host.RunFor(0.5f);
            Assert.True(Host.Press("Option2"));
            game.Until(() => Line == "I'm Mina. I run this little shop.", "the second branch");
            Tap(game, "Nice to meet you, Kai.");
            // Compare evaluates an expression against the loaded save's variables; after the
            // second branch, asked is 2.
            Assert.True(Gm.LoadedSaveData.Data.Compare("asked == 2"));
            Assert.True(Host.Press("BtnOnHome"));
            // Going home uploads the save, whose Data is JSON with variables and strings; the wait
            // matches that exact serialization.
            game.Until(() => game.Server.User.Saves.Values.Any(s => s.Data == "{\"variables\":{\"asked\":2},\"strings\":{}}"), "the save on the server");
        }

        [Fact]
        public void ScriptFunctionsReachTheirModules()
        {
            using var game = Start();
            // The server's sample chapter image and sound are reused for every asset. The canvas
            // defines a background bg, a 50 by 50 box and a character group mina with two
            // expression images.
            string png = Path.Combine(game.Server.DataDir, "sample/ep1/ch1.png"), wav = Path.Combine(game.Server.DataDir, "sample/ep1/ch1.wav");
            Own(game, $"bgm({wav})\nambient({wav})\nse({wav})\nvoice({wav})\nbackground(bg)\nbackground_effect(sepia)\ncanvas_add(b1, box, 100, 200)\n@mina enter(normal, smile, 540, 300)\n"
                + "camera_move(100, 50, 1.5, 0)\ncamera_effect(character, greyscale)\nquake(1, v, 5)\nhide_ui()\nOne.\n@mina change_position(600, 300, time:0.5)\n@mina change_parts(expression:normal)\n"
                + "popup(Title, Hello)\nmetrics(k, v)\nfadeout()\nwait 2\nTwo.\nsurvey(T, D, p)\nvoice_stop()\n@mina exit()\ncanvas_remove(b1)\nhide_text()\nwait input\nThree.",
                $"<image id='bg' type='background' path='{png}' w='1080' h='1920'/><image id='box' type='character' w='50' h='50'/>"
                + $"<group id='mina' type='character'><variants name='expression'><image name='normal' path='{png}' w='10' h='10'/><image name='smile' w='10' h='10'/></variants></group>");
            game.Until(() => Line == "One.", "the first line");
            // Joins the canvas sprite names in hierarchy order, so the assertions also check the
            // order in which elements were added.
            string Sprites() => string.Join(",", CanvasManager.Instance.GetComponentsInChildren<SpriteRenderer>().Select(r => r.name));
            Assert.Equal("bg,,box", Sprites());
            Assert.True(Playing("BGM", "music") && Playing("SFX", "ambient") && Playing("SFX", "sfx") && Playing("VOICE", "voice"));
            // camera_move(100, 50, 1.5, 0) leaves the camera at (150, 75) with scale 1.5, which is
            // the given point times the scale: 100 × 1.5 = 150 and 50 × 1.5 = 75.
            Assert.Equal((new Vector2(150, 75), 1.5f), (CanvasManager.CameraPos, CanvasManager.CameraScale));
            // background_effect sets the background camera's effect and camera_effect the
            // character camera's.
            Assert.Equal((CameraManager.EFFECT_TYPE.SEPIA, CameraManager.EFFECT_TYPE.GREYSCALE), (CameraManager.Instance.GetEffect(CameraManager.CAMERA_TYPE.BACKGROUND), CameraManager.Instance.GetEffect(CameraManager.CAMERA_TYPE.CHARACTER)));
            Host.Frame();
            // The quake shows one frame later as a nonzero y offset on the character camera, and
            // hide_ui has hidden the game UI.
            Assert.NotEqual(0, CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.CHARACTER).transform.localPosition.y);
            Assert.False(GameUIManager.Instance.GameUI.visible);
            Host.Tap();
            game.Until(() => Host.Find("BtnOK") != null, "the popup");
            Host.RunFor(1);
            // The popup holds the thread at command 17 on the line One., while change_position has
            // already moved mina to (600, 300) at z -1.
            Assert.Equal(("One.", 17), (Line, Cmd));
            Assert.Equal(new Vector3(600, 300, -1), CanvasManager.Instance.transform.GetComponentsInChildren<Transform>().First(t => t.name == "mina").localPosition);
            Host.Press("BtnOK");
            // After OK, the fadeout and the wait 2 keep One. on screen with the fade image active
            // until Two. follows.
            Host.RunFor(1.5f);
            Assert.Equal("One.", Line);
            Assert.True(GameUIManager.Instance.FadeScreen.fimage.gameObject.activeSelf);
            game.Until(() => Line == "Two.", "the line after the wait");
            Tap(game, "Two.");
            game.Until(() => Host.Find("BtnCancel") != null, "the survey");
            var survey = UnityEngine.Object.FindObjectOfType(typeof(ModalSurvey));
            // The survey hides the text box. By then exit and canvas_remove have left only bg, and
            // voice_stop has left the music playing.
            Assert.False(GameUIManager.Instance.GameText.gameObject.activeSelf);
            Assert.Equal("bg", Sprites());
            Assert.True(Playing("BGM", "music"));
            Host.RunFor(0.5f);
            Host.Press("BtnOk");
            // The metrics(k, v) call reaches the server as a call with id 011002 whose JSON holds
            // key k and value v.
            game.Until(() => game.Server.Calls.Any(c => (string)c["id"] == "011002" && c["json"].ToString().Contains("\"key\":\"k\",\"value\":\"v\"")), "the metrics");
            game.Until(() => survey == null, "the survey closed");
            Host.RunFor(1);
            // Once the survey is closed, the thread waits at command 26 until a tap shows Three.
            Assert.Equal(26, Cmd);
            Tap(game, "Three.");
        }

        [Fact]
        public void ScriptDecimalsReadTheSameUnderACommaLocale()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal separator. The test checks that the script's
            // 1.5 and 0.5 still read as decimals, and the finally block restores the caller's
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var game = Start();
                Own(game, "camera_move(100, 50, 1.5, 0)\nquake(0.5, v, 5)\nOne.", "");
                game.Until(() => Line == "One.", "the first line");
                Host.RunFor(1);
                var camera = CameraManager.Instance.GetCamera(CameraManager.CAMERA_TYPE.CHARACTER).transform;
                // Three frames in a row, taken after the second run, must show scale 1.5 and y 0,
                // by which time the quake lasting 0.5 has ended.
                for (int i = 0; i < 3; i++, Host.Frame()) Assert.Equal((1.5f, 0f), (CanvasManager.CameraScale, camera.localPosition.y));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void AutoAndFastForwardGoOnByThemselvesUntilATapOrAChoiceAndPauseHidesTheText()
        {
            using var game = Start();
            // Fast forward runs to the question at command 5 and stops there. After Option1 it
            // runs to command 8 and stops again, at the branch.
            Assert.True(Host.SetToggle("TogOnFastFoward", true));
            game.Until(() => Host.Find("Option1") != null, "the question");
            Host.RunFor(2);
            Assert.Equal(5, Cmd);
            Assert.True(Host.Press("Option1"));
            game.Until(() => Cmd == 8, "the branch");
            Host.RunFor(1);
            Assert.Equal(8, Cmd);
            // Auto mode moves to the next line without a tap. After the tap to the prologue's last
            // line, four more seconds leave the thread at command 19.
            Assert.True(Host.SetToggle("TogOnAutoMode", true));
            game.Until(() => Line == "Rest a little more, Kai.", "auto mode's next line");
            Tap(game, "The prologue ends here.");
            Host.RunFor(4);
            Assert.Equal(19, Cmd);
            // Pause hides the text box; a tap brings it back without moving past command 19.
            Assert.True(Host.Press("BtnPause"));
            Host.RunFor(1);
            Assert.False(GameUIManager.Instance.GameText.gameObject.activeSelf);
            Host.Tap();
            Host.RunFor(1);
            Assert.Equal((19, true), (Cmd, GameUIManager.Instance.GameText.gameObject.activeSelf));
        }

        [Fact]
        public void HistoryListsTheLinesReadWithTheirSpeakers()
        {
            using var game = Start();
            Tap(game, "Oh, you're finally awake, Kai.");
            Host.Tap();
            game.Until(() => Host.Find("Option1") != null, "the question");
            Host.RunFor(0.5f);
            Host.Press("Option1");
            game.Until(() => Cmd == 8, "the branch");
            Tap(game, "Rest a little more, Kai.");
            Assert.True(Host.Press("BtnOnStory"));
            Host.RunFor(0.5f);
            // History entries prefix the speaker's name and a colon, the narrator's lines have no
            // prefix, and empty texts are filtered out.
            var lines = GameUIManager.Instance.ModalWrap.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != "").ToArray();
            Assert.Equal(new[] { First, "Mina: Oh, you're finally awake, Kai.", "Mina: You're in my shop. You fainted at the door.", "Rest a little more, Kai." }, lines);
        }

        [Fact]
        public void InGameMenusRenameShowTheDebugEntriesAndKeepTheSettings()
        {
            // The debug flag adds debug entries to the in-game menu, and the finally block sets it
            // back to false.
            Host.IsDebugBuild = true;
            try
            {
                using var game = Start();
                Assert.True(Host.Press("BtnOnMenu"));
                Host.RunFor(0.5f);
                var titles = GameUIManager.Instance.ModalWrap.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
                // The four entries starting at AUTO must appear in this order.
                Assert.Equal(new[] { "AUTO", "CHAPTER CHANGE", "JUMP TO", "SHOW DEBUG INFO" }, titles.Skip(titles.IndexOf("AUTO")).Take(4));
                // Turning on the toggle named Toggle shows the in-game debug UI.
                Assert.True(Host.SetToggle("Toggle", true));
                Assert.True(GameUIManager.Instance.InGameDebugUI.gameObject.activeSelf);
                // Name opens the name input, and the typed name becomes PlayerName when OK is
                // pressed.
                Assert.True(Host.Press("Name"));
                game.Until(() => Host.Type("m_inputField", "Rin"), "the name input");
                Host.RunFor(0.5f);
                Assert.True(Host.Press("m_okButton"));
                Assert.Equal("Rin", Gm.PlayerName);
                Host.RunFor(0.5f);
                Assert.True(Host.Press("block"));
                Host.RunFor(0.5f);
                Assert.True(Host.Press("BtnOnInGameMenu"));
                Host.RunFor(0.5f);
                // Each slider writes its local setting. AutoModeSpeed 1 also sets AutoModeWaitMin
                // to 1, and the text background's alpha follows the 0.2.
                Assert.True(Host.SetSlider("BGMVolume", 0.3f) && Host.SetSlider("TextBackgroundAlpha", 0.2f) && Host.SetSlider("AutoModeSpeed", 1));
                var local = UserDataManager.Instance.UserLocal;
                Assert.Equal((0.3f, 0.2f, 1f, 1f), (local.BGMVolume, local.DialogBoxAlpha, local.AutoDialogSpeed, Gm.AutoModeWaitMin));
                Assert.Equal(0.2f, GameUIManager.Instance.GameText.textbg.color.a);
                Assert.True(Host.Press("BtnHome"));
                game.Until(() => !Gm.IsInGame && Host.Find("BtnPlay") != null, "home");
            }
            finally { Host.IsDebugBuild = false; }
        }

        [Fact]
        public void WithNoNicknameTheFirstLineAsksForOneAndTheStoryWaits()
        {
            using var game = Start(null);
            // With no nickname, the story waits at command 3 with empty text for the name input,
            // even after two seconds.
            game.Until(() => Host.Find("m_inputField") != null, "the name input");
            Host.RunFor(2);
            Assert.Equal((3, ""), (Cmd, Line));
            Assert.True(Host.Type("m_inputField", "Rin") && Host.Press("m_okButton"));
            game.Until(() => Line == First, "the first line");
            Tap(game, "Oh, you're finally awake, Rin.");
            Assert.True(Host.Press("BtnOnHome"));
            // The entered name is used in the lines, and after going home it is stored on the
            // server under nickname key 1.
            game.Until(() => game.Server.User.Nicknames.GetValueOrDefault(1) == "Rin", "the name on the server");
        }

        [Fact]
        public void HomeSendsTheSaveAndContinuingResumesAtTheSavedLine()
        {
            using var game = Start();
            Tap(game, "Oh, you're finally awake, Kai.");
            Assert.True(Host.Press("BtnOnHome"));
            game.Until(() => !Gm.IsInGame && Host.Find("BtnContinueGame") != null, "home");
            // Saves is keyed by a tuple of three ids; the save under (1, 1, 1) records command 4,
            // the line that was showing.
            Assert.Equal(4, game.Server.User.Saves[(1, 1, 1)].CommandId);
            Assert.True(Host.Press("BtnContinueGame"));
            game.Until(() => Line == "Oh, you're finally awake, Kai.", "the saved line");
            Assert.Equal(4, Cmd);
            // Continuing brings back the music along with the saved line at command 4.
            Assert.True(Playing("BGM", "music"));
        }

        [Fact]
        public void DebugRowsListTheChaptersAutoPlayAndJumpAndTheCommandListRestartTheThreadAtTheCommand()
        {
            Host.IsDebugBuild = true;
            try
            {
                using var game = Start();
                Assert.True(Host.Press("BtnOnMenu"));
                Host.RunFor(0.5f);
                // CHAPTER CHANGE lists the chapters, including the Prologue, and AUTO plays on to
                // the question without taps.
                Assert.True(Host.Press("CHAPTER CHANGE"));
                game.Until(() => Host.ScreenText().Contains("Prologue"), "the chapter list");
                Assert.True(Host.Press("ModalChapterList(Clone)/BtnClose"));
                Host.RunFor(0.5f);
                Assert.True(Host.Press("AUTO"));
                game.Until(() => Host.Find("Option2") != null, "the question, reached without a tap");
                Host.RunFor(0.5f);
                Assert.True(Host.Press("Option2") && Host.Press("BtnOnMenu"));
                Host.RunFor(0.5f);
                Assert.True(Host.Press("JUMP TO"));
                // JUMP TO takes a command id typed into the input, 17 here.
                game.Until(() => Host.Type("m_inputField", "17"), "the id input");
                Host.RunFor(0.5f);
                Assert.True(Host.Press("m_okButton"));
                game.Until(() => Line == "Nice to meet you, Kai.", "the jumped-to line");
                GameUIManager.ShowModal<ModalCommandList>("Prefabs/Modals/ModalCommandList");
                Host.RunFor(0.5f);
                // The command list marks the current command with a color tag and shows [name]
                // without replacing it; pressing another entry restarts the thread at that
                // command.
                Assert.Contains("<color=#FF1B00>ID : 17 Mina:Nice to meet you, [name].</color>", GameUIManager.Instance.ModalWrap.GetComponentsInChildren<Text>().Select(t => t.text));
                Assert.True(Host.Press("ID : 19 NARRATOR:The prologue ends here."));
                game.Until(() => Line == "The prologue ends here." && Cmd == 19, "the listed command");
                // a restart while the restarted thread still waits to play
                Gm.ResumeGame(4);
                // Waiting for READY_TO_PLAY catches the thread before it plays, so the second
                // ResumeGame meets that state.
                game.Until(() => Cmd == 4 && Gm.ActiveThread.STATUS == COMMAND_STATUS.READY_TO_PLAY, "the thread ready at 4");
                Gm.ResumeGame(17);
                game.Until(() => Line == "Nice to meet you, Kai." && Cmd == 17, "the second restart");
            }
            finally { Host.IsDebugBuild = false; }
        }

        [Fact]
        public void TheScriptsEndStartsTheNextChapterAndTheEpisodesLastAsksForAReview()
        {
            using var game = Start();
            game.Server.ClockOffset = System.TimeSpan.FromDays(3);
            // The server clock is moved three days ahead before episode 2 starts. Its first
            // chapter ends at command 16 and its second at 19.
            Gm.RequestGameStart(1, 2);
            game.Until(() => Line == "Morning light fell across the dusty shelves.", "the episode's first line");
            End(game, 16);
            game.Until(() => Host.Find("BtnContinue") != null, "the chapter end");
            Host.RunFor(0.5f);
            Assert.True(Host.Press("BtnContinue"));
            game.Until(() => Line == "The visitor shook the rain from his coat.", "the next chapter");
            // After the chapter change the server holds 1 ticket, and the save for the next
            // chapter has chapter id 2.
            Assert.Equal((1, 2), (game.Server.User.Ticket, game.Server.User.Saves[(1, 2, 1)].ChapterId));
            End(game, 19);
            game.Until(() => Host.Find("BtnSubmit") != null, "the review");
            // The episode's last chapter end asks for a review, and both chapters of episode 2 are
            // marked finished on the server.
            Assert.True(game.Server.User.Finished.SetEquals(new[] { (1, 2, 1), (1, 2, 2) }));
        }
    }
}
