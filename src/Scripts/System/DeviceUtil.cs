/*
 * Gathers the app and device values used in API requests: version, OS type, package name, country,
 * device name, app type and a per-install UUID. It also opens the store page through a URL fetched
 * from the server.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// 端末・アプリの情報（API のヘッダなどに使う）。
    /// </summary>
    public static class DeviceUtil
    {
        /// <summary> パッケージ名の設定（環境変数）と既定値 </summary>
        private const string PACKAGE_NAME_SETTING = "QUAVOTO_PACKAGE_NAME";
        /// <summary>
        /// Used when the environment variable is unset or empty.
        /// </summary>
        private const string DEFAULT_PACKAGE_NAME = "com.example.quavoto.sample";

        /// <summary> アプリ種別: 1 = 複数ドラマのアプリ, 2 = 1 ドラマの個別アプリ（このビルド） </summary>
        private const string APP_TYPE_INDIVIDUAL = "2";

        private const string OS_TYPE_IOS = "ios";
        private const string OS_TYPE_ANDROID = "android";

        private const string UUID_KEY = "uuid";

        public static string GetAppVersion()
        {
            return Application.version;
        }

        public static string GetOSType()
        {
            // macOS players also report "ios"; every other platform, the editor included, reports
            // "android".
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                return OS_TYPE_IOS;
            }
            return OS_TYPE_ANDROID;
        }

        /// <summary>
        /// このアプリのドラマのパッケージ名
        /// </summary>
        public static string GetPakcageName()
        {
            string name = Environment.GetEnvironmentVariable(PACKAGE_NAME_SETTING);
            return string.IsNullOrEmpty(name) ? DEFAULT_PACKAGE_NAME : name;
        }

        /// <summary>
        /// 端末の国コード（ISO 3166 の 2 文字、分からなければ US）
        /// </summary>
        public static string GetLocalCountryCode()
        {
            try
            {
                string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                // Empty codes, codes that are not two letters and "IV" are rejected, so they fall
                // back to US.
                if (!string.IsNullOrEmpty(code) && code.Length == 2 && code != "IV")
                {
                    return code;
                }
            }
            catch (Exception)
            {
            }
            // Also reached when reading the region throws.
            return "US";
        }

        public static string GetDeviceName()
        {
            return RuntimeInformation.OSDescription;
        }

        /// <summary>
        /// インストール元（ストアのリファラ）。無し。
        /// </summary>
        public static string GetReferrer()
        {
            // Always empty; no referrer is read.
            return string.Empty;
        }

        public static string GetAppType()
        {
            return APP_TYPE_INDIVIDUAL;
        }

        /// <summary>
        /// 端末の UUID（初回に作成して PlayerPrefs に保存）
        /// </summary>
        public static string GetOrCreateUUID()
        {
            // The UUID is made once and saved right away, so later calls and later launches return
            // the same value until PlayerPrefs is cleared.
            string uuid = PlayerPrefs.GetString(UUID_KEY, string.Empty);
            if (string.IsNullOrEmpty(uuid))
            {
                uuid = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(UUID_KEY, uuid);
                PlayerPrefs.Save();
            }
            return uuid;
        }

        /// <summary>
        /// ストアのアプリのページを開く（URL はサーバから取得: 010003）
        /// </summary>
        public static void OpenStoreUrl()
        {
            var api = SingletonMonoBehaviour<ApiManager>.Instance;
            if (api == null)
            {
                return;
            }
            // The URL arrives in a callback, so the page opens later, not inside this call.
            api.RequestStoreUrl((url) =>
            {
                // An empty or null URL opens nothing.
                if (!string.IsNullOrEmpty(url))
                {
                    Application.OpenURL(url);
                }
            });
        }

        /// <summary>
        /// セーフエリア（ノッチ）に合わせる。ノッチの無い画面のため変更しない。
        /// </summary>
        public static void ApplySafeArea(Transform target)
        {
        }
    }
}
