// Stands in for the Tapjoy Unity SDK (TapjoyUnity): placements answer at once and show nothing; no currency is ever awarded.
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnConnectSuccessHandler();
		public delegate void OnConnectFailureHandler();
		public delegate void OnAwardCurrencyResponseHandler(string currencyName, int balance);
		public delegate void OnAwardCurrencyResponseFailureHandler(string error);
		public delegate void OnSpendCurrencyResponseHandler(string currencyName, int balance);
		public delegate void OnSpendCurrencyResponseFailureHandler(string error);
		public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);
		public delegate void OnGetCurrencyBalanceResponseFailureHandler(string error);
		public delegate void OnEarnedCurrencyHandler(string currencyName, int amount);

		public static event OnConnectSuccessHandler OnConnectSuccess;
		public static event OnConnectFailureHandler OnConnectFailure;
		public static event OnAwardCurrencyResponseHandler OnAwardCurrencyResponse;
		public static event OnAwardCurrencyResponseFailureHandler OnAwardCurrencyResponseFailure;
		public static event OnSpendCurrencyResponseHandler OnSpendCurrencyResponse;
		public static event OnSpendCurrencyResponseFailureHandler OnSpendCurrencyResponseFailure;
		public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;
		public static event OnGetCurrencyBalanceResponseFailureHandler OnGetCurrencyBalanceResponseFailure;
		public static event OnEarnedCurrencyHandler OnEarnedCurrency;

		public static bool IsConnected { get; private set; }

		static Tapjoy()
		{
			Host.Resetting += () =>
			{
				IsConnected = false; UserID = null;
				OnConnectSuccess = null; OnConnectFailure = null; OnAwardCurrencyResponse = null; OnAwardCurrencyResponseFailure = null;
				OnSpendCurrencyResponse = null; OnSpendCurrencyResponseFailure = null; OnGetCurrencyBalanceResponse = null;
				OnGetCurrencyBalanceResponseFailure = null; OnEarnedCurrency = null;
			};
		}
		public static string UserID { get; private set; }

		// Nothing in the game connects; a test (or a host) may, and then OnConnectSuccess fires.
		public static void Connect()
		{
			// The real SDK connects over the network, later, and may raise OnConnectFailure; here
			// OnConnectSuccess runs before Connect returns and nothing raises OnConnectFailure.
			IsConnected = true;
			OnConnectSuccess?.Invoke();
		}

		public static void SetUserID(string userId) => UserID = userId;

		/// <summary>
		/// Empty here; the real SDK shows its default earned-currency alert.
		/// </summary>
		public static void ShowDefaultEarnedCurrencyAlert() { }

		/// <summary>
		/// Only logs, ignoring the campaign id; the real SDK reports the purchase to Tapjoy.
		/// </summary>
		public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId = null) =>
			Debug.Log($"[Tapjoy] TrackPurchase {productId} {productPrice} {currencyCode}");
	}

	public class TJActionRequest
	{
		public bool IsCompleted { get; private set; }
		public void Completed() => IsCompleted = true;
	}

	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);
		public delegate void OnPurchaseRequestHandler(TJPlacement placement, TJActionRequest request, string productId);
		public delegate void OnRewardRequestHandler(TJPlacement placement, TJActionRequest request, string itemId, int quantity);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;
		public static event OnPurchaseRequestHandler OnPurchaseRequest;
		public static event OnRewardRequestHandler OnRewardRequest;

		readonly string name;
		bool available;

		static TJPlacement()
		{
			Host.Resetting += () =>
			{
				OnRequestSuccess = null; OnRequestFailure = null; OnContentReady = null; OnContentShow = null;
				OnContentDismiss = null; OnPurchaseRequest = null; OnRewardRequest = null;
			};
		}

		TJPlacement(string name) { this.name = name; }

		public static TJPlacement CreatePlacement(string placementName) => new TJPlacement(placementName);

		public string GetName() => name;
		public bool IsContentAvailable() => available;

		// Answers at once: OnRequestSuccess, then OnContentReady if nothing has shown the content meanwhile.
		public void RequestContent()
		{
			// The real SDK fetches content over the network and answers later, or with
			// OnRequestFailure, which nothing here raises.
			available = true;
			OnRequestSuccess?.Invoke(this);
			if (available) OnContentReady?.Invoke(this);
		}

		// Nothing to show: OnContentShow then OnContentDismiss, and never a reward or purchase request.
		public void ShowContent()
		{
			if (!available) return;
			available = false;
			OnContentShow?.Invoke(this);
			OnContentDismiss?.Invoke(this);
		}
	}
}
