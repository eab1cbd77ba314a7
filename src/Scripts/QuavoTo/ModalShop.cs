/*
 * A shop modal with coin, ruby and ticket tabs and live currency counters. Init finds child
 * references by name through Remap, fills the counters, and wires the tab toggles, the close
 * button and the offer-wall button. Update refreshes the counters every frame while user status
 * exists. ExecuteAfterOneFrame builds the activity callback given to every item, makes sure shop
 * product data is available, then selects the tab named in Data["tab"]. Turning a tab on clears
 * Content and creates one item per matching product.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalShop : GNUIModal
    {
        /// <summary>
        /// These are the child names Remap looks up. The tab names are also the Toggle object names
        /// that SetTab and LoadItems match, so renaming a toggle in the prefab needs the same
        /// change here.
        /// </summary>
        const string CONTENT = "Content";
        const string DEAL_WRAP = "DealWrap";
        const string NAV_TAB = "NavTab";
        const string TAB_COINS = "coinsToggle";
        const string TAB_RUBIES = "rubiesToggle";
        const string TAB_TICKETS = "ticketsToggle";
        const string COINS_COUNTER = "coinsCounter";
        const string TICKETS_COUNTER = "ticketsCounter";
        const string RUBIES_COUNTER = "rubiesCounter";
        const string BTN_CLOSE = "BtnClose";
        const string BTN_TAPJOY = "BtnTapjoy";

        #region inspector exposed fields
        [SerializeField]
		Transform Content;
		[SerializeField]
		Transform DealWrap;
		[SerializeField]
		ToggleGroup NavBar;
		[SerializeField]
		Text CoinsCounter;
		[SerializeField]
		Text TicketsCounter;
		[SerializeField]
		Text RubiesCounter;
		[SerializeField]
		Button BtnClose;
        /// <summary>
        /// Not serialized; Remap is its only assignment.
        /// </summary>
        Button BtnTapjoy;
		
		#endregion

		/// <summary>
		/// Built in ExecuteAfterOneFrame: it refreshes the counters, then calls the caller's
		/// onActivity if Data supplies one. It is passed to each item created afterward.
		/// </summary>
		Action m_OnActivity;
        /// <summary>
        /// Lists only the direct children of Content, including inactive ones, and is recomputed on
        /// each access.
        /// </summary>
        private List<Transform> ItemObjList => Content.GetComponentsInChildren<Transform>(true).Where(c => c.transform.parent == this.Content).ToList();

		public override void Init()
		{
			base.Init ();
            // While the shop is open the back-hiding override is FALSE; the close button sets it
            // to DISABLED before hiding.
            GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.FALSE;
			// Remap must run before ClearObjects and Refresh, because both use the references it
			// assigns.
			Remap ();

            this.ClearObjects();
			this.Refresh ();

			// Every toggle change goes to OnTabChange, which ignores the toggle being turned off,
			// so a tab switch loads items once, for the newly selected tab.
			this.NavBar.GetToggles().ForEach( T => {
				T.onValueChanged.AddListener((a) =>{
                    OnTabChange(T);
                });	
			});

			//button LISTENERS
			this.BtnClose.onClick.AddListener(() => {
				GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
				this.Hide();
			});

            // The loading view is hidden on every outcome: offer-wall failure, or status request
            // success or failure.
            this.BtnTapjoy.onClick.AddListener(() =>
            {
                var loading = GlobalSceneManager.ShowLoading(true);

                SingletonMonoBehaviour<AdManager>.Instance.RequestOfferWall(() => {

                    // ステータスのアップデートが必須なので リロードする
                    SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStatus(() => {
                        if (null != loading)
                        {
                            loading.Hide();
                        }
                    }, () =>
                    {
                        if (null != loading)
                        {
                            loading.Hide();
                        }
                    });

                }, () => {
                    if (null != loading)
                    {
                        loading.Hide();
                    }
                });
            });
        }

        public override void Remap()
        {
            this.Content = transform.Child(CONTENT);
            this.DealWrap = transform.Child(DEAL_WRAP);
            this.NavBar = this.transform.Child<ToggleGroup>(NAV_TAB);
            this.CoinsCounter = this.transform.Child<Text>(COINS_COUNTER);
            this.TicketsCounter = this.transform.Child<Text>(TICKETS_COUNTER);
            this.RubiesCounter = this.transform.Child<Text>(RUBIES_COUNTER);
            this.BtnClose = this.transform.Child<Button>(BTN_CLOSE);
            this.BtnTapjoy = this.transform.Child<Button>(BTN_TAPJOY);
        }

		private void Update(){

            // Refresh dereferences UserStatus, so the per-frame update is skipped while it is
            // null.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null) {
				return;
			}
			this.Refresh ();
		}

		public void Refresh()
		{
			this.CoinsCounter.text = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point.ToString();
			this.RubiesCounter.text = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby.ToString();
			this.TicketsCounter.text = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum.ToString ();
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();

			m_OnActivity = () => {
				this.Refresh();
				if(this.Data != null && this.Data.ContainsKey("onActivity")){
					((System.Action)this.Data["onActivity"])();        
				}
			};

            // ストーリー画面でのcoin/ticket/ruby 購入導線から呼び出されても大丈夫なようにしている
            this.RequestShopProduct(() =>
            {
                // The tab is chosen after product data is ready: "ruby" selects rubies, "ticket"
                // selects tickets and "point" selects coins. Any other value, or no tab key,
                // leaves the toggles unchanged.
                string TabType = null;
                if (this.Data != null && this.Data.ContainsKey("tab"))
                {
                    TabType = (string)this.Data["tab"];
                    Debug.Log("DATA_TAB: " + TabType);
                    if (String.Equals(TabType, "ruby"))
                    {
                        this.SetTab(TAB_RUBIES);
                    }
                    else if (string.Equals(TabType, "ticket"))
                    {
                        this.SetTab(TAB_TICKETS);
                    }
                    else if (string.Equals(TabType, "point"))
                    {
                        this.SetTab(TAB_COINS);
                    }
                    else
                    {
                        //no tab match
                    }
                }
            });
        }

        public void SetTab(string toggleName)
        {
            Debug.Log("Setting tab:" + toggleName);
            // Toggles are matched by GameObject name; (bool)tab is Unity's existence check, which
            // is false for null or destroyed objects.
            var tab = this.NavBar.GetToggles().FirstOrDefault(t => (t.name == toggleName));
            if ((bool)tab)
            {
                // Setting isOn to a value it already has raises no change event in Unity, so
                // OnTabChange is called directly to reload an already-selected tab.
                if (tab.isOn)
                {
                    this.OnTabChange(tab);
                }
                tab.isOn = true;
            }
        }

        public void OnTabChange(Toggle toggle)
        {
            if (!toggle.isOn) { return; }
            Debug.Log("OnTabChange: " + toggle.name);
            this.LoadItems(toggle.name);
        }

		void RequestShopProduct(System.Action OnFinish, System.Action OnError = null)
		{
			// The server request is made only while PurchaseManager is not initialized; otherwise
			// OnFinish runs at once with the existing master data.
			if (!SingletonMonoBehaviour<PurchaseManager>.Instance.IsInitialized ()) {				
				SingletonMonoBehaviour<ApiManager>.Instance.RequestShopProduct (OnFinish, OnError);
			} else {
				OnFinish();	
			}
		}			

		void ClearObjects()
		{
			// 表示しているオブジェクトがあったら削除する
            Content.DestroyChildren();
		}

		/// <summary>
		/// Each item gets its data under paramName. It gets onActivity only if ExecuteAfterOneFrame
		/// has already built the callback.
		/// </summary>
		private void AddItem<ParamType> (string prefab, string paramName, object data) where ParamType : GNUIComponent
		{
			var param = new Dictionary<string, object> {
				{ paramName, data }
			};

			if (null != m_OnActivity) {
				param ["onActivity"] = m_OnActivity;
			}

            GNUIManager.LoadUIBase<ParamType> ( prefab, this.Content, param, true );

		}

        private void LoadItems( string TabType )
		{
			// Clearing comes first, so an early return on a null list leaves the tab empty rather
			// than showing the previous tab's items.
			this.ClearObjects ();
            switch (TabType)
            {
                case TAB_COINS:
                    List<ExchangeProductMasterData> exchangeProductPointList = SingletonMonoBehaviour<MasterDataManager>.Instance.ShopProductResponseData.ExchangeProductList;
                    if (exchangeProductPointList == null)
                    {
                        Debug.LogWarning("ExchangeProductPointList is null");
                        return;
                    }

                    exchangeProductPointList.ForEach(p =>
                    {
                        // The coins tab lists exchange products of all three groups, each with its
                        // own prefab; any other AssetGroupId is skipped.
                        switch (p.AssetGroupId)
                        {
                            case (int)ExchangeProductMasterData.Type.Ruby:
                                this.AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_RUBY_ITEM, "ExchangeProductMasterData", p);
                                break;
                            case (int)ExchangeProductMasterData.Type.Ticket:
                                this.AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_TICKET_ITEM, "ExchangeProductMasterData", p);
                                break;
                            case (int)ExchangeProductMasterData.Type.Coin:
                                this.AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_COIN_ITEM, "ExchangeProductMasterData", p);
                                break;
                        }
                    });

                    break;
                case TAB_TICKETS:
                case TAB_RUBIES:
                    List<ShopProductMasterData> productOthersList = SingletonMonoBehaviour<MasterDataManager>.Instance.ShopProductResponseData.ProductList;
                    if (productOthersList == null)
                    {
                        Debug.LogWarning("ProductOthersList is null");
                        return;
                    }

                    // Tickets and rubies share one product list, filtered to the tab's group; for
                    // example, the rubies tab keeps only Ruby entries before the inner switch
                    // picks each prefab.
                    switch (TabType)
                    {
                        case TAB_TICKETS:
                            productOthersList = productOthersList.Where(p => p.AssetGroupId == (int)ShopProductMasterData.AssetGroupType.Ticket).ToList();
                            break;
                        case TAB_RUBIES:
                            productOthersList = productOthersList.Where(p => p.AssetGroupId == (int)ShopProductMasterData.AssetGroupType.Ruby).ToList();
                            break;
                    }
                                            
                    productOthersList.ForEach(p =>
                    {
                        switch (p.AssetGroupId)
                        {
                            case (int)ShopProductMasterData.AssetGroupType.Ruby:
                                this.AddItem<ShopProductItem> (ENGINE_V1_COMPONENT.SHOP_RUBY_ITEM, "ShopProductMasterData", p);
                                break;
                            case (int)ShopProductMasterData.AssetGroupType.Ticket:
                                this.AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_TICKET_ITEM, "ShopProductMasterData", p);
                                break;
                        }
                    });
                    break;
                // Any other toggle name loads nothing, leaving Content empty.
                default:
                    break;
            }
		}
	}
}
