// Stands in for the Facebook Unity SDK (Facebook.Unity): initialises, but has no sign-in or share service here, so both answer cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	internal class Result : ILoginResult, IShareResult
	{
		public string Error => FB.Unavailable;
		public bool Cancelled => true;
		public string RawResult => "{\"cancelled\":true,\"error\":\"" + FB.Unavailable + "\"}";
		public string PostId => null;
	}

	public static class FB
	{
		internal const string Unavailable = "Facebook is not available here";
		static FB() { Host.Resetting += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; }; }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			// onInitComplete runs at once inside Init and onHideUnity is never called, whereas the
			// Facebook SDK calls back once its own initialisation finishes.
			onInitComplete?.Invoke();
		}

		/// <summary>
		/// Only writes to the Unity log, where the SDK would report an app activation to Facebook.
		/// </summary>
		public static void ActivateApp() => Debug.Log("[FB] ActivateApp");

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Debug.Log("[FB] LogInWithReadPermissions: " + Unavailable);
			callback?.Invoke(new Result());
		}

		public static void LogOut() => AccessToken.CurrentAccessToken = null;

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Debug.Log("[FB] ShareLink " + contentURL + ": " + Unavailable);
			callback?.Invoke(new Result());
		}
	}
}
