/*
 * Shows one store product and buys it. ExecuteAfterOneFrame takes the ShopProductMasterData in
 * Data and fills the deal title, amount, description, deal ribbon and price. A button click sends
 * the product's Sku to PurchaseManager.BuyConsumable behind a loading overlay and reports the
 * result in a modal. On success, the optional onActivity callback from Data is not run directly;
 * it is handed to the confirm modal as its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using UnityEngine.Purchasing;

namespace QuavoTo
{
	public class ShopProductItem : GNUIComponent
	{
	    private const string DEAL_TEXT = "DealTitle";
	    private const string TITLE_TEXT = "TitleText";
	    private const string DESC_TEXT = "DescText";
	    private const string PRICE_TEXT = "PriceText";
	    private const string DEAL_RIBBON = "DealRibbon";
	    
		[SerializeField]
		Button m_Button;
        [SerializeField]
        Text m_dealTitle;
		[SerializeField]
		Text m_Title;
		[SerializeField]
		Text m_Description;
		[SerializeField]
		Text m_Price;
		[SerializeField]
		GameObject DealRibbon;
		
		public void OnClick()
		{
		    // Data must be non-null here. A missing product entry only logs a warning.
		    if(!Data.ContainsKey("ShopProductMasterData")) {
		        Debug.LogWarning("ShopProductMasterData is missing");
		        return;
		    }
		    ShopProductMasterData spmd = (ShopProductMasterData)Data["ShopProductMasterData"];
		    
		    GNUIBase loading = GlobalSceneManager.ShowLoading(false);
		    // Both callbacks hide the shared loading handle before showing their modal; only the
		    // success path leads to onActivity.
		    SingletonMonoBehaviour<PurchaseManager>.Instance.BuyConsumable(spmd.Sku, () => {
		        if(loading != null)
		        {
		            loading.Hide();
		        }
		        GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_COMPLETE"), () => {
		            if(Data.ContainsKey("onActivity"))
		            {
		                ((System.Action)Data["onActivity"]).Invoke();
		            }
		        });
		    }, () => {
		        if(loading != null)
		        {
		            loading.Hide();
		        }
		        GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_FAILED"));
		    });
		}
		
		/// <summary>
		/// Same flow as OnClick, but it goes through ApiManager.RequestDummyPurchase with the whole
		/// master data. The loading result is cast to GNUIModal, which throws if ShowLoading
		/// returns another non-null type.
		/// </summary>
		private void RequestPurchase(ShopProductMasterData spmd)
		{
		    GNUIModal loading = (GNUIModal)GlobalSceneManager.ShowLoading(false);
		    SingletonMonoBehaviour<ApiManager>.Instance.RequestDummyPurchase(spmd, () => {
		        if(loading != null)
		        {
		            loading.Hide();
		        }
		        GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_COMPLETE"), () => {
		            if(Data.ContainsKey("onActivity"))
		            {
		                ((System.Action)Data["onActivity"]).Invoke();
		            }
		        });
		    }, () => {
		        if(loading != null)
		        {
		            loading.Hide();
		        }
		        GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_FAILED"));
		    });
		}

		public override void Init ()
		{
			base.Init();
			// Remap resolves the children before the setters clear them, and the ribbon starts
			// hidden until data sets it.
			this.Remap();
			SetTitle(string.Empty);
			SetDescription(string.Empty);
			SetPrice(string.Empty);
			SetDealTitle(string.Empty);
			m_Button.onClick.AddListener(() =>{ this.OnClick(); });
			if(DealRibbon)
			{
				DealRibbon.SetActive(false);
			}
		}

        public override void Remap()
        {
            // The Button is always re-read from this object. The other fields keep their Inspector
            // values and fall back to named children only when unset.
            this.m_Button = this.GetComponent<Button>();
            this.m_dealTitle = this.m_dealTitle ?? this.transform.Child<Text>(DEAL_TEXT);
            this.m_Title = this.m_Title ?? this.transform.Child<Text>(TITLE_TEXT);
            this.m_Description = this.m_Description ?? this.transform.Child<Text>(DESC_TEXT);
            this.m_Price = this.m_Price ?? this.transform.Child<Text>(PRICE_TEXT);
            this.DealRibbon = this.DealRibbon ?? this.transform.Child(DEAL_RIBBON).gameObject;
        }

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			if(Data != null && Data.ContainsKey("ShopProductMasterData"))
			{
				var spmd = (ShopProductMasterData)Data["ShopProductMasterData"];
				SetShopProductMasterData(spmd);
			}
		}

        public void SetShopProductMasterData(ShopProductMasterData spmd)
        {
            SetDealTitle(spmd.Title);
            // The amount includes the bonus: Num 100 with Bonus 20 shows "x120".
            SetTitle(string.Format("x{0}", spmd.Num + spmd.Bonus));
            SetDescription(spmd.Description);
            if(DealRibbon)
            {
                DealRibbon.SetActive(spmd.DealFlg);
            }
            // The store's localized price string is preferred. If PurchaseManager has no product
            // for the Sku, the Price string from the master data is shown.
            Product product = SingletonMonoBehaviour<PurchaseManager>.Instance.GetProduct(spmd.Sku);
            if(product != null)
            {
                SetPrice(product.metadata.localizedPriceString);
            }else
            {
                SetPrice(spmd.Price);
            }
        }
		
		public void SetDealTitle(string title)
		{
			// Each setter skips a missing Text, so an item without that child still works.
			if(m_dealTitle) { m_dealTitle.text = title; }
		}
		
		public void SetTitle(string title)
		{
			if(m_Title) { m_Title.text = title; }
		}
		
		public void SetDescription(string desc)
		{
			if(m_Description) { m_Description.text = desc; }
		}
		
		public void SetPrice(string price)
		{
			if(m_Price) { m_Price.text = price; }
		}
	}
}
