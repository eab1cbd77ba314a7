using TapjoyUnity;

using UnityEngine;
using System;

namespace QuavoTo
{
    /// <summary>
    /// Singleton that turns Tapjoy SDK events into offerwall callbacks. Only the instance equal to
    /// Instance survives Awake and subscribes to the events.
    /// </summary>
    public class AdManager : SingletonMonoBehaviour<AdManager>
    {
        public const string OFFERWALL_PLACEMENT_NAME = "OfferWall";

        /// <summary>
        /// Only one offerwall request's callbacks are held. Each RequestOfferWall call overwrites
        /// both, so an earlier caller whose request is still pending never hears back.
        /// </summary>
        private Action m_offerWallCBSuccess = null;
        private Action m_offerWallCBFailed = null;

        //flag for initial placement request after the game is initialized
        public bool shouldPreload = false;
        public bool contentIsReadyForPlacement = false;

        /// <summary>
        /// Only HandleConnectSuccess sets this, and nothing in this class clears it. Until then
        /// every offerwall request fails at once.
        /// </summary>
        private bool isTapjoyConnected = false;

        public void Awake()
        {
            // A duplicate removes only this component, not its GameObject. Returning before Init
            // keeps the static Tapjoy events from getting a second set of handlers.
            if (this != SingletonMonoBehaviour<AdManager>.Instance)
            {
                Destroy(this);
                return;
            }

            Init();
        }

        public void Init()
        {
            TapjoyInit();
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        Action cbInterstitialFinished = null;
        public static void TrackPurchase(string productId, string currencyCode, double price)
        {
            TapjoyUnity.Tapjoy.TrackPurchase(productId, currencyCode, price);
        }

        public bool IsInterstitialAvailable()
        {
            return false;
        }

        public void ShowInterstitial(Action cb = null)
        {
            cbInterstitialFinished = cb;
        }

        public void OnNativeExceptionReceivedFromSDK(string message)
        {
        }

        /// <summary>
        /// These are += on static SDK events, so each call adds every handler again and it then
        /// fires once per subscription. Awake guards against duplicate instances, but Init is
        /// public and has no such guard.
        /// </summary>
        private void TapjoyInit()
        {
            // Subscribe for notifications for all Awarding Currency Responses
            Tapjoy.OnAwardCurrencyResponse += HandleAwardCurrencyResponse;
            // Subscribe for notifications for all failed Awarding Currency Responses
            Tapjoy.OnAwardCurrencyResponseFailure += HandleAwardCurrencyResponseFailure;
            // Subscribe for notifications for Spend Currency Responses
            Tapjoy.OnSpendCurrencyResponse += HandleSpendCurrencyResponse;
            // Subscribe for notifications for failed Spend Currency Responses
            Tapjoy.OnSpendCurrencyResponseFailure += HandleSpendCurrencyResponseFailure;
            // Subscribe for notifications for Get Currency Balance Responses
            Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
            // Subscribe for notifications for failed Get Currency Balance Responses
            Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;
            // Subscribe for notifications for currency balance
            Tapjoy.OnEarnedCurrency += HandleEarnedCurrency;

            // Subscribe for notifications for for when a content is available to show.
            TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
            // Subscribe for notifications for for when a content request has failed.
            TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
            // Subscribe for notifications for for when a content is ready.
            TJPlacement.OnContentReady += HandlePlacementContentReady;
            // Subscribe for notifications for for when a content begins.
            TJPlacement.OnContentShow += HandlePlacementContentShow;
            // Subscribe for notifications for when an content is dismissed.
            TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;

            // Subscribe for notifications for placement purchase requests.
            TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
            // Subscribe for notifications for placement currency reward requests.
            TJPlacement.OnRewardRequest += HandleOnRewardRequest;

            // Subscribe for notifications for Tapjoy connect success
            Tapjoy.OnConnectSuccess += HandleConnectSuccess;
            // Subscribe for notifications for Tapjoy connect failure
            Tapjoy.OnConnectFailure += HandleConnectFailure;
        }

        /// <summary>
        /// The callbacks are stored before the connection check. When not connected, the failure
        /// callback runs synchronously inside this call. Otherwise the placement handlers below run
        /// one of them later.
        /// </summary>
        public void RequestOfferWall(Action cbSuccess = null, Action cbFailed = null)
        {
            // CreatePlacement() adds a new placement with the specified name to the placements array and returns a reference to it.
            m_offerWallCBSuccess = cbSuccess;
            m_offerWallCBFailed = cbFailed;
            if (isTapjoyConnected)
            {
                // A new placement is created for every request. The handlers match placements by
                // name, not by reference, so any placement named OfferWall drives these callbacks.
                TJPlacement offerwall_placement = TJPlacement.CreatePlacement(OFFERWALL_PLACEMENT_NAME);
                offerwall_placement.RequestContent();
            }
            else
            {
                if(m_offerWallCBFailed != null)
                {
                    m_offerWallCBFailed();
                }
            }
        }

        // Callback occurs when Tapjoy has successfully connected to the Tapjoy server.
        public void HandleConnectSuccess()
        {
            isTapjoyConnected = true;
            // The Tapjoy user ID is set only after a successful connect, from the device UUID.
            Tapjoy.SetUserID(DeviceUtil.GetOrCreateUUID());
        }

        // Callback occurs when there is an error reported while connecting to the Tapjoy server.
        public void HandleConnectFailure()
        {
        }

        // Callback occurs when the request has successfully returned data.
        public void HandlePlacementRequestSuccess(TJPlacement placement)
        {
            // Content is shown as soon as the request returns. The success callback waits until
            // the content is dismissed.
            if (placement.IsContentAvailable())
            {
                if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
                {
                    placement.ShowContent();
                }
            }
            else
            {
                //bad placement name most likely
                if (placement.GetName() == OFFERWALL_PLACEMENT_NAME && m_offerWallCBFailed != null) { m_offerWallCBFailed(); }
            }
        }

        // Callback occurs when content request has failed.
        public void HandlePlacementRequestFailure(TJPlacement placement, string error)
        {
            if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
            {
                if(m_offerWallCBFailed != null) { m_offerWallCBFailed(); }
            }
        }

        // Callback occurs when content is ready to show - this callback let's you know when the
        // next content is available.
        public void HandlePlacementContentReady(TJPlacement placement)
        {
            if(placement.IsContentAvailable())
            {
            }
        }

        // Callback occurs when content is on the screen
        public void HandlePlacementContentShow(TJPlacement placement)
        {
        }

        // Callback occurs when content is dismissed and no longer on the screen
        public void HandlePlacementContentDismiss(TJPlacement placement)
        {
            //since we just dismissed some content, we should need a new placement
            contentIsReadyForPlacement = false;

            // Success here means the offerwall was shown and closed. It does not mean any currency
            // was earned.
            if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
            {
                if(m_offerWallCBSuccess != null) { m_offerWallCBSuccess(); }
            }
        }
        private void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
        {
            // Purchase requests are acknowledged without acting on productId.
            request.Completed();
        }

        private void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
        {
            // Reward requests are acknowledged without granting itemId or quantity here.
            request.Completed();
        }

        // Callback occurs when awarding currency response has succeeded.
        public void HandleAwardCurrencyResponse(string currencyName, int balance)
        {
        }

        // Callback occurs when awarding currency response has failed.
        public void HandleAwardCurrencyResponseFailure(string error)
        {
        }

        // Callback occurs when get or spend currency response has succeeded.
        public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
        {
        }

        // Callback occurs when get currency response has failed.
        public void HandleGetCurrencyBalanceResponseFailure(string error)
        {
        }

        // Callback occurs when spend currency response has succeeded.
        public void HandleSpendCurrencyResponse(string currencyName, int balance)
        {
        }

        // Callback occurs when spend currency response has failed.
        public void HandleSpendCurrencyResponseFailure(string error)
        {
        }

        // Callback occurs when this notification arrives.
        public void HandleEarnedCurrency(string currencyName, int amount)
        {
            // Earned currency only triggers the SDK's default alert. No balance is changed in this
            // class.
            Tapjoy.ShowDefaultEarnedCurrencyAlert();
        }
    }
}
