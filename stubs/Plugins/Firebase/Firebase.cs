// Stands in for Firebase Analytics (events are recorded in a list and logged) and Firebase Messaging (no push service here).
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public static readonly List<(string Name, string Parameter, object Value)> Logged = new List<(string, string, object)>();
		static FirebaseAnalytics() { Host.Resetting += () => { lock (Logged) Logged.Clear(); }; }

		public static void LogEvent(string name) => LogEvent(name, null, null);

		public static void LogEvent(string name, string parameterName, object parameterValue)
		{
			lock (Logged) Logged.Add((name, parameterName, parameterValue));
			Debug.Log("[FirebaseAnalytics] " + name + (parameterName == null ? "" : " " + parameterName + "=" + parameterValue));
		}
	}
}

namespace Firebase.Messaging
{
	/// <summary>
	/// Has no members here. The real class exposes token and message-received events.
	/// </summary>
	public static class FirebaseMessaging { }
}
