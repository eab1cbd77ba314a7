// Stands in for Google Play Games (pre-0.11 API): sign-in always succeeds locally.
using System;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;
		static PlayGamesPlatform() { UnityEngine.Host.Resetting += () => instance = null; }
		public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();
		public bool IsAuthenticated { get; private set; }

		/// <summary>
		/// The configuration is ignored here; the real method builds the instance from it.
		/// </summary>
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) => instance ??= new PlayGamesPlatform();

		public static PlayGamesPlatform Activate() => Instance;

		public void Authenticate(Action<bool> callback)
		{
			IsAuthenticated = true;
			callback?.Invoke(true);
		}
	}
}
