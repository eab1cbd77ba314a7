/*
 * Signs the player in by running a platform sign-in (Google Play Games, Game Center, or none) and
 * an OAuth request side by side. The caller's callback runs once both have succeeded. A failed
 * platform sign-in shows a confirm modal whose OK button retries, while a failed OAuth request is
 * retried at once. Play Games is configured and activated in Awake, before any login.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace QuavoTo
{
    public class LoginManager : SingletonMonoBehaviour<LoginManager>
    {

        public enum LoginType
        {
            NONE,
            GGPS,
            IOSGC
        }

        /// <summary>
        /// Shared between OauthLogin's callbacks and the wait loop in _Login, and reset to false at
        /// the start of every request.
        /// </summary>
        private bool oauthSuccess;

        private void Awake()
        {
            oauthSuccess = false;
            InitializePlayGames();
        }

        // アカウント認証
        public void Login(LoginType loginType, Action CB)
        {
            StartCoroutine(_Login(loginType, CB));
        }

        private IEnumerator _Login(LoginType loginType, Action CB)
        {
            bool isPlatformLoginSuccess = false;
            PlatformLogin(loginType, () =>
            {
                isPlatformLoginSuccess = true;
            });

            OauthLogin();

            // Polled once per frame. With NONE the platform flag is already true here, because
            // PlatformLogin calls back synchronously for that type.
            while (!isPlatformLoginSuccess || !oauthSuccess)
            {
                yield return null;
            }
            CB();
        }

        private void OauthLogin()
        {
            oauthSuccess = false;

            SingletonMonoBehaviour<NetworkManager>.Instance.OauthRequest(() =>
            {
                oauthSuccess = true;
            },
            () =>
            {
                // The failure path starts a new request, so the flag stays false until some
                // request succeeds.
                OauthLogin();
            });
        }

        public void PlatformLogin(LoginType loginType, Action CB)
        {
            var cb = new Action<bool>(R => {
                Debug.LogFormat("<color=orange>DoLogin for {0} Result:{1} </color>", loginType.ToString(), R);
                if (R)
                {
                    CB();
                }
                else
                {
                    // On failure the user sees the localized network error, and pressing OK
                    // repeats the same sign-in with the same callback.
                    GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NETWORK_DEFAULT_ERROR"), () =>
                    {
                        PlatformLogin(loginType, CB);
                    }, true);
                }
            });

            switch (loginType)
            {

                case LoginType.NONE:
                    CB();
                    break;

                case LoginType.GGPS:

                    GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(cb);

                    break;

                case LoginType.IOSGC:

                    Social.localUser.Authenticate(cb);

                    break;
            }
        }

        public static void FacebookLogin(Action<bool> CB)
        {
            FacebookManager.DoLogin(CB);
        }

        public static string GetPlatformAccountId()
        {
            return Social.localUser.id;

        }

        private void InitializePlayGames()
        {

            // The builder is used with its default settings.
            var clientConfig = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();

            var config = clientConfig.Build();

            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);

            GooglePlayGames.PlayGamesPlatform.Activate();



        }

    }
}
