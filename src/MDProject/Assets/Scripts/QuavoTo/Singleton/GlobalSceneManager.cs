/*
 * Switches between scenes one at a time using additive loading. The target becomes the current
 * scene at once, and on the next frame the previous scene is unloaded and the new one is loaded
 * and made active. Callbacks for a scene that is still loading are kept in a static map keyed by
 * scene name and chained together. They run one frame after the load finishes, followed by each
 * registered responder's OnSceneLoaded. Requests for the current scene, or for a scene that cannot
 * be loaded, run the callback immediately without loading. Modal requests are forwarded to a
 * registered IModalInterface, or to the in-game or out-of-game UI manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo
{
    /// <summary>
    /// 画面遷移を行うクラス
    /// シーンは3つ準備して随時読み込み
    /// 既に読み込まれている場合は、移動後にリソース解放を行う
    /// </summary>
    public class GlobalSceneManager : SingletonMonoBehaviour<GlobalSceneManager>
    {
        public enum HidingModalsOverride
        {
            DISABLED,
            TRUE,
            FALSE,
        }
        public static HidingModalsOverride overrideBackHidingModals = HidingModalsOverride.DISABLED;
        /// <summary>
        /// GlobalSceneManagerに頼らずにModalを管理するインターフェース
        /// </summary>
        public interface IModalInterface
        {
            void ShowConfirmModal(string message, Action cbOk, bool hideOtherModals = true);
            void ShowShop(IDictionary<string, object> param);
            GNUIBase ShowLoading(bool hideOtherModals = true);
        }

        /// <summary>
        /// Maps a scene name to the callback chain of a load in progress. A key exists only from
        /// the start of a load until its callbacks run, and a null value means no callback has been
        /// given.
        /// </summary>
        private static Dictionary<string, Action> m_loadingScenes = new Dictionary<string, Action>();
        /// <summary>
        /// Created lazily on the first registration and null until then.
        /// </summary>
        private static List<GlobalSceneResponder> m_responders;
        /// <summary>
        /// Name of the last scene started by LoadScene, set before its load completes. It is null
        /// before the first load and during a login reload.
        /// </summary>
        private string m_currentScene;
        private static List<string> m_scenesInBuild = null;

        /// <summary>
        /// /インターフェースの適用
        /// </summary>
        private static IModalInterface modalInterface = null;
        /// <summary>
        /// A later registration replaces the earlier one. While none is registered,
        /// ShowConfirmModal and ShowShop do nothing and ShowLoading returns null.
        /// </summary>
        public static void RegisterModalInterface(IModalInterface iface) { modalInterface = iface; }

        public static void RegisterResponder(GlobalSceneResponder responder)
        {
            if (m_responders == null)
            {
                m_responders = new List<GlobalSceneResponder>();
            }

            // Duplicates are ignored, so a responder is notified once per completed load.
            if (!m_responders.Contains(responder))
            {
                m_responders.Add(responder);
            }
        }

        public static void UnregisterResponder(GlobalSceneResponder responder)
        {
            if (m_responders != null)
            {
                m_responders.Remove(responder);
            }
        }

        public void Awake()
        {
            // 複数個作成された場合は、2個目以降は削除
            if (this != Instance)
            {
                Destroy(this);
                return;
            }
        }

        public void Start()
        {
            // LoginScene is loaded only when it can be loaded, so a build without it starts
            // without any scene switch.
            if (HasLoginScene())
            {
                LoadScene("LoginScene");
            }
        }
        private static Action agi;

        public bool IsMainScene()
        {
            // True for any of the three main layouts, so callers need not know which one was
            // loaded.
            return IsCurrentScene("MainScene") || IsCurrentScene("TabletMainScene") || IsCurrentScene("IPhoneXScene");
        }

        public bool IsCurrentScene(string name)
        {
            return string.Equals(name, m_currentScene);
        }

        public static void ReloadLoginScene()
        {
            // When no scene is current, or a scene other than LoginScene is current, an ordinary
            // load replaces it.
            if (string.IsNullOrEmpty(SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene) || !SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene.Equals("LoginScene"))
            {
                LoadScene("LoginScene");
            }
            else
            {
                //シーンを再ロードする（ログアウト時に使用）
                ExecuteOnNextFrame(() => {
                    UnloadScene("LoginScene");
                    // Clearing the name stops LoadScene from treating LoginScene as already
                    // loaded. It also leaves LoadScene no scene to unload a second time.
                    SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene = null;
                    LoadScene("LoginScene");
                });
            }
        }

        public static void LoadMainScene(Action executeOnLoad = null)
        {
            GameManager.FixPortrait();
            LoadScene("MainScene", executeOnLoad);
        }

        public static bool IsTablet()
        {
            // Long side divided by short side, so orientation does not matter. For example,
            // 2048x1536 gives 1.33 and counts as a tablet, while 1920x1080 gives 1.78 and does
            // not.
            float currentScreenRatio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);

            if (currentScreenRatio < 1.46)
            {
                return true;
            }

            return false;
        }

        public static void LoadGameScene(Action executeOnLoad = null)
        {
            LoadScene("GameScene", executeOnLoad);
        }

        public static void LoadTutorialScene(Action executeOnLoad = null)
        {
            LoadScene("TutorialScene", executeOnLoad);
        }

        public static void LoadIndividualScene(Action executeOnLoad = null)
        {
            LoadScene("IndividualScene", executeOnLoad);
        }

        public static bool HasLoginScene()
        {
            return IsSceneExists("LoginScene");
        }

        private static bool IsSceneExists(string scene)
        {
            // The result decides whether LoadScene loads the scene or just runs the callback
            // straight away.
            return Application.CanStreamedLevelBeLoaded(scene);
        }

        private static IEnumerator OnNextFrame(Action f)
        {
            yield return null;

            f();
        }

        private static void ExecuteOnNextFrame(Action f)
        {
            // The coroutine belongs to the singleton, so destroying that object also stops any
            // pending deferred actions.
            SingletonMonoBehaviour<GlobalSceneManager>.Instance.StartCoroutine(OnNextFrame(f));
        }

        private static IEnumerator LoadSceneRoutine(string name, Action executeOnLoad)
        {
            AsyncOperation async = new AsyncOperation();

            // Additive mode leaves already loaded scenes in place; the previous scene is removed
            // by UnloadScene in LoadScene.
            async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);

            while (!async.isDone)
            {
                yield return null;
            }

            var nextScene = SceneManager.GetSceneByName(name);
            // The loaded scene becomes the active one, which receives newly created objects. This
            // step is skipped if the scene cannot be found by name.
            if (nextScene.IsValid())
            {
                SceneManager.SetActiveScene(nextScene);
            }

            // コールバックはループが抜ける前に実行されるため、1フレーム遅らせて呼び出す
            if (executeOnLoad != null)
            {
                ExecuteOnNextFrame(executeOnLoad);
            }
        }

        private static void LoadScene(string scene, Action executeOnLoad = null)
        {
            // A load for this scene is already running, so no second load starts. A new callback
            // is appended to run after the stored one: stored A plus new B becomes a chain that
            // calls A, then B.
            if (m_loadingScenes.TryGetValue(scene, out Action prevLoading))
            {

                if (executeOnLoad != null)
                {
                    m_loadingScenes[scene] = prevLoading == null ? executeOnLoad : () =>
                    {
                        prevLoading();
                        executeOnLoad();
                    };
                }

                return;
            }

            // The scene is already current, so nothing is loaded and the callback runs
            // synchronously.
            if (!string.IsNullOrEmpty(SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene) && SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene.Equals(scene))
            {

                if (executeOnLoad != null)
                {
                    executeOnLoad();
                }

                return;
            }

            // The scene cannot be loaded, so the current scene stays unchanged, but the callback
            // still runs so the caller's flow continues.
            if (!IsSceneExists(scene))
            {

                if (executeOnLoad != null)
                {
                    executeOnLoad();
                }

                return;
            }

            var sceneToUnload = SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene;
            // The name is set before loading, so IsCurrentScene and later requests see the new
            // scene at once.
            SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene = scene;

            m_loadingScenes.Add(scene, executeOnLoad);
            // Both the unload of the old scene and the start of the new load happen on the next
            // frame, not within this call.
            ExecuteOnNextFrame(() =>
            {
                if (!string.IsNullOrEmpty(sceneToUnload)) UnloadScene(sceneToUnload);

                SingletonMonoBehaviour<GlobalSceneManager>.Instance.StartCoroutine(LoadSceneRoutine(scene, () =>
                {
                    // The map is read here rather than captured earlier, so callbacks chained
                    // while the load was running are included. Removing the key afterwards lets
                    // the next request for this scene start a fresh load.
                    if (m_loadingScenes.TryGetValue(scene, out Action cb))
                    {
                        if (cb != null)
                        {
                            cb();
                        }

                        m_loadingScenes.Remove(scene);
                    }

                    if (m_responders != null)
                    {
                        foreach (var responder in m_responders)
                        {
                            // Responders are told after the scene's own callbacks have run, and
                            // they receive the scene name.
                            responder.OnSceneLoaded(scene);
                        }
                    }
                }));
            });
        }

        private static void UnloadScene(string scene)
        {
            SceneManager.UnloadScene(scene);

            // Frees assets that are no longer referenced now that the old scene's objects are
            // gone.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// 作成したダイアログUIを表示する
        /// このメソッドを使うことで Modal間の連携ができる
        /// </summary>
        public static void ShowConfirmModal(string message, Action cbOk = null, bool hideOtherModals = true)
        {
            if (modalInterface == null)
            {
                return;
            }

            modalInterface.ShowConfirmModal(message, cbOk, hideOtherModals);

        }
        public static GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            if (modalInterface == null)
            {
                return null;
            }

            return modalInterface.ShowLoading(hideOtherModals);
        }
        public static void ShowShop(IDictionary<string, object> param)
        {
            if (modalInterface == null)
            {
                return;
            }

            modalInterface.ShowShop(param);
        }
        public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            // In game, modals go through GameUIManager; otherwise they go through UIManager with
            // the same arguments.
            if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
            {
                return GameUIManager.ShowModal<T>(name, param, callback, hideOtherModals);
            }
            return UIManager.ShowModal<T>(name, param, callback, hideOtherModals);
        }
    }
}
