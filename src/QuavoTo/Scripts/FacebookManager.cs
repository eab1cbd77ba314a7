/*
 * Wraps the Facebook Unity SDK for sign-in and link sharing. Init initializes the SDK and logs an
 * app activation. DoLogin initializes first when needed, then asks for public_profile and email
 * read permissions, and AuthCallback turns the SDK's logged-in flag into a true or false result.
 * Share posts a fixed link and reports success or failure through an optional callback. clientID
 * exposes the signed-in user's id, or an empty string otherwise.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using QuavoTo.V1;
using QuavoTo;

namespace QuavoTo
{
public class FacebookManager
{
	public FacebookManager ()
	{
		
	}
	/// <summary>
	/// Empty unless the SDK is both initialized and logged in.
	/// </summary>
	public static string clientID {
        get {
            if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn) {
                return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
            }
            return string.Empty;
        }
    }

    public void LogOut()
    {
        Facebook.Unity.FB.LogOut();
    }

    public static void Init(System.Action<bool> onResult)
    {
        if (!Facebook.Unity.FB.IsInitialized)
        {
            // Initialize the Facebook SDK
			Facebook.Unity.FB.Init(() => {
				// The SDK calls this when initialization ends. onResult(true) is reported only on
				// success, after the activation is logged.
				if (Facebook.Unity.FB.IsInitialized)
				{
					Facebook.Unity.FB.ActivateApp();
					onResult(true);
				}
				else
				{
					Debug.Log("Failed to Initialize the Facebook SDK");
				}
			}, null, null);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            Facebook.Unity.FB.ActivateApp();
        }
    }

    public void Share(System.Action<bool> OnFinish = null)
    {
        // Title and description are empty strings, and no image is given.
        Facebook.Unity.FB.ShareLink(new System.Uri("https://developers.facebook.com/"),"","",null,(Facebook.Unity.IShareResult result) =>
          {
              // A cancelled share counts as failure, like an error. A post id or any other
              // completed result counts as success.
              if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
              {
                  Debug.Log("ShareLink Error: " + result.Error);

                  if(null!=OnFinish) OnFinish(false);
              }
              else if (!String.IsNullOrEmpty(result.PostId))
              {
                  // Print post identifier of the shared content
                  Debug.Log(result.PostId);
                  if(null!=OnFinish) OnFinish(true);
              }
              else
              {
                  Debug.Log("ShareLink success!");
                  if(null!=OnFinish) OnFinish(true);
              }
          });
    }

    public static void DoLogin(System.Action<bool> onResult)
    {
        // Login is wrapped so it can run either right away or after asynchronous initialization
        // succeeds.
        System.Action login = () =>
        {
            var perms = new List<string>() { "public_profile", "email"};
            Facebook.Unity.FB.LogInWithReadPermissions(perms, (Facebook.Unity.ILoginResult authResult) =>
            {
                AuthCallback(authResult, onResult);
            });
        };
        if (!Facebook.Unity.FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            Init(success =>
            {
                if (success)
                {
                    login();
                }
                else
                {
                    onResult(false);
                }
            });
        }
        else
        {
            login();
        }
    }

    /// <summary>
    /// Uses the same classification as Share's inline handler but only logs, reporting nothing to a
    /// caller.
    /// </summary>
    private static void ShareCallback(Facebook.Unity.IShareResult result)
    {
        if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("ShareLink Error: " + result.Error);
        }
        else if (!String.IsNullOrEmpty(result.PostId))
        {
            // Print post identifier of the shared content
            Debug.Log(result.PostId);
        }
        else
        {
            Debug.Log("ShareLink success!");
        }
    }

    private static void AuthCallback(Facebook.Unity.ILoginResult result, System.Action<bool> success)
    {
        // The outcome is judged by the SDK's logged-in flag, not by fields of result. On success,
        // the user id and each granted permission are logged before success(true).
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            // Print current access token's User ID
            Debug.Log("FB.User.ID: " + aToken.UserId);
            // Print current access token's granted permissions
            foreach (string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }

            success(true);
        }
        else
        {
            Debug.Log("User cancelled login");

            success(false);
        }
    }

}
}
