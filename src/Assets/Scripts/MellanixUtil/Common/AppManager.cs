/*
 * Starts the Facebook SDK, registers for scene-load notifications and reacts to the app going to
 * the background and back. Going to the background during a game marks the loaded save data dirty
 * and requests a remote update. Coming back after more than an hour since the last login triggers
 * a new login, or a reload of the login scene. Named commands with string arguments ("drama",
 * "episode") are queued in a dictionary and run when a main scene loads; each one that succeeds is
 * removed. OpenFirstScene picks the first scene from the queued commands and the user's last play
 * state.
 */
using UnityEngine;
using System;
using System.Linq;
using Facebook.Unity;
using System.Collections.Generic;

namespace QuavoTo
{
    public class AppManager : SingletonMonoBehaviour<AppManager>, GlobalSceneResponder
    {
        /// <summary>
        /// Seconds allowed since the last login before a resume asks for a new login; 3600 is one
        /// hour.
        /// </summary>
        const double refreshDuration = 3600;
        /// <summary>
        /// pause holds the last pauseStatus seen. resume becomes true only on a paused-to-unpaused
        /// change and is cleared on every pause.
        /// </summary>
        private bool pause = false;
        private bool resume = false;

        void Start()
        {
            // ActivateApp sits inside the init callback so it runs only after the SDK has finished
            // initializing.
            FB.Init(delegate ()
            {
                FB.ActivateApp();
            });
            // Matched by the unregister in OnDestroy, so the scene manager does not keep calling a
            // destroyed responder.
            GlobalSceneManager.RegisterResponder(this);
        }

        private void OnDestroy()
        {
            GlobalSceneManager.UnregisterResponder(this);
        }

        public bool IsNeedLoginRequest()
        {
            // Example: last login at 1000 and now 4700 gives 3700 > 3600, so true; a gap of
            // exactly 3600 gives false.
            double loginDurationSec = TimeUtil.SecondsSinceEpoch - UserDataManager.Instance.UserLocal.LastLoginAt;
            return (loginDurationSec > refreshDuration);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // In editor mode pause events are ignored, so pause and resume never change there.
            if (EditorInteractManager.IsInEditorMode()) { return; }

            // Because pause starts false, the first unpaused call at startup does not count as a
            // resume.
            if (pause && !pauseStatus)
            {
                resume = true;
            }

            pause = pauseStatus;

            if (pauseStatus)
            {
                // Cleared on each pause so a resume from an earlier cycle cannot carry over into
                // the next foreground return.
                resume = false;

                if (GameManager.Instance.IsInGame && GameManager.Instance.LoadedSaveData != null)
                {
                    // The save data is marked dirty just before the remote update is requested.
                    GameManager.Instance.LoadedSaveData.IsDirty = true;
                    GameManager.Instance.UpdateRemoteUserData();
                }
            }
            //BACKGROUND -> FOREGROUND
            else if (resume && IsNeedLoginRequest())
            {
                // In a game the login is refreshed through the API. Outside a game only the main
                // scene reloads the login scene; other scenes do nothing.
                if (GameManager.Instance.IsInGame)
                {
                    ApiManager.Instance.RequestLogin();
                }
                else
                {
                    if (GlobalSceneManager.Instance.IsMainScene())
                    {
                        GlobalSceneManager.ReloadLoginScene();
                    }
                }
            }
        }

        void OnApplicationQuit()
        {
        }

        public void OnSceneLoaded(string sceneName)
        {
            if (EditorInteractManager.IsInEditorMode()) { return; }

            // GameScene does nothing here. Both the phone and tablet main scenes run any queued
            // drama and episode commands.
            if (string.Equals(sceneName, "GameScene"))
            {
            }
            else if (string.Equals(sceneName, "MainScene") || string.Equals(sceneName, "TabletMainScene"))
            {
                string[] arr = { "drama", "episode" };
                ExecuteCommands(arr);
            }
        }

        /// <summary>
        /// Keyed by command name, so at most one command per name can be pending.
        /// </summary>
        private Dictionary<string, AppCommand> commands = new Dictionary<string, AppCommand>();

        private void ExecuteCommands(string[] list)
        {
            if (list.Length == 0) { return; }
            
            foreach (string command in list)
            {
                if (commands.ContainsKey(command))
                {
                    // A command that fails stays queued and is tried again on the next main-scene
                    // load.
                    if (Execute(commands[command]))
                    {
                        commands.Remove(command);
                    }
                }
            }
        }

        public void AddCommand(string _command, Dictionary<string, string> _args)
        {
            if (string.IsNullOrEmpty(_command)) { return; }
            // A second command with a name that is already pending is dropped, even if its
            // arguments differ.
            if (commands.ContainsKey(_command)) { return; }

            // After a resume on the main scene, drama and episode commands run at once without
            // being queued, and other names are dropped. Off the main scene they are queued.
            // Without a resume every command is queued.
            if (resume)
            {
                if (GlobalSceneManager.Instance.IsMainScene())
                {
                    string[] arr = { "drama", "episode" };
                    if (arr.Any(v => string.Equals(v, _command)))
                    {
                        // The result is ignored, so a command that fails here is lost rather than
                        // queued.
                        Execute(new AppCommand() { command = _command, args = _args });
                    }
                }
                else
                {
                    commands.Add(_command, new AppCommand() { command = _command, args = _args });
                }
            }
            else
            {
                commands.Add(_command, new AppCommand() { command = _command, args = _args });
            }
        }

        /// <summary>
        /// Returns true only when the needed arguments parse as ints and UIManager exists. Example:
        /// {"id": "12"} opens drama 12; "abc" or an unknown command name returns false.
        /// </summary>
        private bool Execute(AppCommand cmd)
        {
            if (string.Equals(cmd.command, "drama"))
            {
                int dramaId;
                if (cmd.args.ContainsKey("id") && int.TryParse(cmd.args["id"], out dramaId) && UIManager.IsInstantiated())
                {
                    UIManager.OpenDramaPage(dramaId);
                    return true;
                }
            }
            else if (string.Equals(cmd.command, "episode"))
            {
                int dramaId, episodeId;
                if (cmd.args.ContainsKey("drama_id") && int.TryParse(cmd.args["drama_id"], out dramaId)
                    && cmd.args.ContainsKey("episode_id") && int.TryParse(cmd.args["episode_id"], out episodeId) && UIManager.IsInstantiated())
                {
                    // The drama page is opened before the episode page.
                    UIManager.OpenDramaPage(dramaId);
                    UIManager.OpenEpisodePage(episodeId);
                    return true;
                }
            }
            return false;
        }

        public void OpenFirstScene()
        {
            Debug.Log("commands.Count: " + commands.Count);
            
            // Any queued command sends the user to the main scene, where OnSceneLoaded runs it.
            if (commands.Count > 0)
            {
                GlobalSceneManager.LoadMainScene(null);
            }
            else
            {
                //inGame
                if (UserDataManager.Instance.UserLocal.InGame)
                {
                    int dramaId = UserDataManager.Instance.UserLocal.LastPlayedDramaId;
                    int episodeId = UserDataManager.Instance.UserLocal.LastPlayedEpisodeId;

                    var dramaMaster = MasterDataManager.Instance.GetDramaMasterData(dramaId);

                    Action gameOpen = () =>
                    {
                        // Looked up again inside the lambda because RequestProductPage may have
                        // fetched the master data after the first lookup.
                        var dramaMasterData = MasterDataManager.Instance.GetDramaMasterData(dramaId);
                        var saveData = GameManager.Instance.LoadSaveData(dramaId, episodeId);
                        if (saveData != null)
                        {
                            ApiManager.Instance.RequestEpisodeStart(dramaId, episodeId, saveData.ChapterId, saveData.SaveSlot, () =>
                            {
                                // The save data is reloaded after the episode-start request
                                // succeeds, so StartGame uses it as it stands after that request.
                                saveData = GameManager.Instance.LoadSaveData(dramaMasterData.DramaId, episodeId);
                                GameManager.Instance.StartGame(dramaMasterData, saveData);
                            }, () =>
                            {
                                // If the request fails, the user is sent to the main scene and
                                // SetOutGameFlg is called.
                                GlobalSceneManager.LoadMainScene(null);
                                GameManager.Instance.SetOutGameFlg();
                            });
                        }
                        else
                        {
                            GlobalSceneManager.LoadMainScene(null);
                            GameManager.Instance.SetOutGameFlg();
                        }
                    };

                    // If the drama's master data is not available, the product page is requested
                    // first and the game opens from its success callback.
                    if (dramaMaster != null)
                    {
                        gameOpen();
                    }
                    else
                    {
                        //get master data and open game
                        ApiManager.Instance.RequestProductPage(dramaId, gameOpen, () =>
                        {
                            GlobalSceneManager.LoadMainScene(null);
                            GameManager.Instance.SetOutGameFlg();
                        });
                    }
                }
                else if (UserDataManager.Instance.UserLocal.LastPlayedDramaId > 0)
                {
                    // The user has played before but was not in a game when they left, so they go
                    // to the main scene.
                    GlobalSceneManager.LoadMainScene(null);
                    GameManager.Instance.SetOutGameFlg();
                }
                //first open
                else
                {
                    // The drama is found by the app's package name and its first episode is
                    // started in the default slot. The episode list needs at least one entry,
                    // because First() throws on an empty sequence.
                    var dramaMasterData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
                    GameManager.Instance.RequestGameStart(dramaMasterData.DramaId, dramaMasterData.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                }
            }
        }

        /// <summary>
        /// Holds a queued command name and its string arguments.
        /// </summary>
        private class AppCommand
        {
            public string command;
            public Dictionary<string, string> args;
        }
    }
}
