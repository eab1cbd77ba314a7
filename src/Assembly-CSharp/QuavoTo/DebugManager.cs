/*
 * Debug-only helper singleton: it holds inspector flags, builds local override paths under a fixed
 * root, and wraps server debug calls that grant rubies, tickets or points, reset flags and reset
 * assets. Each server action shows a loading overlay first and hides it in both the success and
 * the failure callback, so the overlay never outlives the request. The grant actions first collect
 * an amount through an input modal, using the shared positive-integer validator, and only call the
 * API from the modal's OK callback. It also subscribes to Unity's threaded log event for the
 * lifetime of the enabled component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Network;

namespace QuavoTo
{
    /// <summary>
    /// デバッグマネージャー
    /// </summary>
    public class DebugManager : SingletonMonoBehaviour<DebugManager>
    {
        /// <summary>
        /// Public flag that other code reads directly; nothing in this class reads or changes it.
        /// </summary>
        public bool usePlatformLogin = false;

        [SerializeField]
        private bool showDebugInfo = false;

        [SerializeField]
        private bool exportCurrentDrama = false;

        [SerializeField]
        private bool resourcesOverride = false;
        /// <summary>
        /// First path segment of every override path; getOverridablePath joins it with the package
        /// name and the relative path.
        /// </summary>
        private const string OverrideRoot = "LocalOverload";

        /// <summary>
        /// Entries matched by substring in IsOverridable; when non-empty, this list replaces the
        /// file-existence check.
        /// </summary>
        public List<string> OverrideFiles = new List<string>();

        /// <summary>
        /// Accepts only strictly positive integers: "5" passes, while "0", "-3", "abc" and values
        /// beyond int.MaxValue (TryParse fails) are rejected. The grant modals use it so that a
        /// zero or negative amount cannot be confirmed.
        /// </summary>
        private System.Func<string, bool> validateInt = (string value) => {
            int num;
            if (!int.TryParse(value, out num))
            {
                return false;
            }
            return num > 0;
        };

        #region public static

        public bool IsDebugBuild
        {
            get { return Debug.isDebugBuild; }
        }

        public bool ShowDebugInfo
        {
            // True only when the inspector flag is set and the player is a debug build, so a
            // release build never shows debug info even if the flag was serialized as true.
            get
            {
                if (this.showDebugInfo)
                {
                    return this.IsDebugBuild;
                }
                return false;
            }
            set { this.showDebugInfo = value; }
        }

        public bool ExportCurrentDrama
        {
            get {
                return false;
            }
            set { this.exportCurrentDrama = value; }
        }

        public bool ResourcesOverride
        {
            get {
                return false;
            }
            set { this.resourcesOverride = value; }
        }

        public void InitOverride(string packagename)
        {
        }

        public void RefreshOverride(string packagename)
        {
        }

        /// <summary>
        /// Builds the override location as root/package/path, e.g. ("pkg", "ui/a.png") gives
        /// LocalOverload/pkg/ui/a.png, joined by FileUtil.CombinePath.
        /// </summary>
        public string getOverridablePath(string packagename, string path)
        {
            return FileUtil.CombinePath(new string[] { OverrideRoot, packagename, path });
        }

        /// <summary>
        /// Returns false whenever ResourcesOverride is off. Otherwise, a non-empty OverrideFiles
        /// list decides by substring match (entry "pkg/ui/a.png" matches path "ui/a.png") without
        /// touching the disk, and only an empty list falls back to checking that the override file
        /// exists.
        /// </summary>
        public bool IsOverridable(string packagename, string path)
        {
            if (this.ResourcesOverride)
            {
                string overridablePath = this.getOverridablePath(packagename, path);
                // Called before the existence check so the override location is prepared even when
                // no file is there yet.
                FileUtil.CreateDirectoryIfNotExist(overridablePath);
                if (this.OverrideFiles.Count > 0)
                {
                    return Enumerable.Any<string>(this.OverrideFiles, (string F) =>
                    {
                        return F.Contains(path) || F.Contains(path);
                    });
                }
                if (File.Exists(overridablePath))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler registered
        /// across enable/disable cycles; the threaded variant can be invoked from any thread, not
        /// just the main thread.
        /// </summary>
        private void OnEnable()
        {
            Application.logMessageReceivedThreaded += HandleLog;
        }

        private void OnDisable()
        {
            Application.logMessageReceivedThreaded -= HandleLog;
        }

        /// <summary>
        /// Static, so every instance shares one list.
        /// </summary>
        public static List<LogMessage> logMessages = new List<LogMessage>();

        public struct LogMessage
        {
            public System.DateTime date;
            public string logStr;
            public string stackStr;
            public LogType logType;
        }

        private void HandleLog(string logStr, string stackStr, LogType logType)
        {

        }

        /// <summary>
        /// キャッシュ削除
        /// </summary>
        public IEnumerator DeleteCache()
        {
            //ローディング
            var loading = GlobalSceneManager.ShowLoading(true);
            // Deletes the temporary cache root that DownloadManager keeps its image cache under;
            // the half-second wait that follows keeps the loading overlay up briefly before hiding
            // it. Must be run through StartCoroutine to progress.
            FileUtil.Delete(FileIOManager.TemporaryCachePath);
            
            yield return new WaitForSeconds(0.5f);

            if (loading != null)
            {
                loading.Hide();
            }
        }

        public void AddRubies()
        {
            // Parses the confirmed text again because the modal passes a string; non-numeric input
            // is silently ignored and no request is sent.
            Action<string> cbOk = (string value) =>
                {
                    int num;
                    if(int.TryParse(value, out num))
                    {
                        var loading = GlobalSceneManager.ShowLoading(true);
                        ApiManager.Instance.RequestDebugAssetGrant(ApiManager.AssetTypes.ruby, num, () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        }, () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        });
                    }
                };

            //入力させる
            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("cbOk", cbOk);
                dictionary.Add("validateFunc", this.validateInt);
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, dictionary, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するRuby数", cbOk, this.validateInt, string.Empty, string.Empty);
            }
        }

        public void AddTickets()
        {
            // Same flow as AddRubies, but the amount is granted as the ticket asset type.
            Action<string> cbOk = (string value) =>
            {
                int num;
                if(int.TryParse(value, out num))
                {
                    var loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(ApiManager.AssetTypes.ticket, num, () =>
                    {
                        if (loading != null)
                        {
                            loading.Hide();
                        }
                    }, () =>
                    {
                        if (loading != null)
                        {
                            loading.Hide();
                        }
                    });
                }
            };

            //入力させる
            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("cbOk", cbOk);
                dictionary.Add("validateFunc", this.validateInt);
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, dictionary, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するTicket数", cbOk, this.validateInt, string.Empty, string.Empty);
            }
        }

        public void AddPoint()
        {
            // Same flow as AddRubies, but the amount is granted as the point asset type.
            Action<string> cbOk = (string value) =>
            {
                int num;
                if (int.TryParse(value, out num))
                {
                    var loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(ApiManager.AssetTypes.point, num, () =>
                    {
                        if (loading != null)
                        {
                            loading.Hide();
                        }
                    }, () =>
                    {
                        if (loading != null)
                        {
                            loading.Hide();
                        }
                    });
                }
            };

            //入力させる
            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("cbOk", cbOk);
                dictionary.Add("validateFunc", this.validateInt);
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, dictionary, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するPoint数", cbOk, this.validateInt, string.Empty, string.Empty);
            }
        }

        public void InitFlag()
        {
            var loading = GlobalSceneManager.ShowLoading(true);
            // On success the login scene is reloaded, after the overlay is hidden, so the client
            // restarts from login with the reset server state; on failure only the overlay is
            // hidden and the current scene stays.
            ApiManager.Instance.RequestDebugInit(() =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }

                //ログインシーンに戻す
                GlobalSceneManager.ReloadLoginScene();
            }, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
            });
        }

        public void InitAsset()
        {
            var loading = GlobalSceneManager.ShowLoading(true);
            // Unlike InitFlag, no scene reload follows a successful asset reset.
            ApiManager.Instance.RequestDebugAssetInit(() =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
            }, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
            });
        }
        #endregion
    }
}
