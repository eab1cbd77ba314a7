/*
 * Shows one exchange offer and carries out the exchange. The cost (ExchangeAssetNum), the amount
 * (AssetNum) and a description come from the ExchangeProductMasterData held in Data, and
 * ExchangeAssetGroupId picks the unit suffix for the cost. A click compares the cost with the
 * user's Point balance. If the balance is too low it shows a modal. Otherwise it asks ApiManager
 * to run the exchange behind a loading overlay, and on success it runs the optional onActivity
 * callback from Data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ExchangeProductItem : GNUIComponent
	{
        private const string TITLE_TEXT = "TitleText";
        private const string DESC_TEXT = "DescText";
        private const string ASSET_NUM_TEXT = "AssetNumText";

        [SerializeField]
        Button m_Button;
        [SerializeField]
        Text m_Title;
        [SerializeField]
        Text m_Description;
        [SerializeField]
        Text m_ExchangeAssetNum;

        
        /// <summary>
        /// Does nothing unless Data holds an ExchangeProductMasterData entry, so a click before
        /// data is assigned is ignored.
        /// </summary>
        public void OnClick()
		{
			if(Data != null && Data.ContainsKey("ExchangeProductMasterData"))
			{
				var epmd = (ExchangeProductMasterData)Data["ExchangeProductMasterData"];
				
				RequestExchange(epmd);
			}
		}
        
        /// <summary>
        /// For example, ExchangeAssetNum 500 against 300 points shows MS_NOT_ENOUGH_POINT and sends
        /// no request; equal values go on to the exchange.
        /// </summary>
        private void RequestExchange(ExchangeProductMasterData epmd)
		{
			//pointの現在所持数より交換で必要な個数の方が大きい場合は薬缶を出す
			if(epmd.ExchangeAssetNum > SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point)
			{
				MasterDataManager mdm = SingletonMonoBehaviour<MasterDataManager>.Instance;
				GlobalSceneManager.ShowConfirmModal(mdm.I18N("MS_NOT_ENOUGH_POINT"));
			}
			//問題なければ交換処理を始める
			else
			{
			// Both callbacks capture this overlay handle and hide it before showing their result
			// modal.
			GNUIBase loading = GlobalSceneManager.ShowLoading(false);
			
			SingletonMonoBehaviour<ApiManager>.Instance.RequestExchangeAsset(epmd, () => 
			{
				if(loading != null)
				{
					loading.Hide();
				}
				// Data was already checked for null in OnClick. onActivity is optional, runs
				// before the completion modal, and is never called on failure.
				if(Data.ContainsKey("onActivity"))
				{
					((System.Action)Data["onActivity"]).Invoke();
				}
				GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EXCHANGE_COMPLETE"));
			}, () => 
			{
				if(loading != null)
				{
					loading.Hide();
				}
				GlobalSceneManager.ShowConfirmModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EXCHANGE_FAILED"));
			});
			}
		}
		
		public override void Init ()
		{
			Remap();
			base.Init();
            m_Title.SetText(string.Empty);
            m_Description.SetText(string.Empty);
            m_ExchangeAssetNum.SetText(string.Empty);
            m_Button.onClick.AddListener(() =>{ OnClick(); });
		}

        private void Remap()
        {
            // The Button is always re-read from this object. The three Text fields keep their
            // Inspector values and fall back to the named children only when unset.
            m_Button = this.GetComponent<Button>();
            m_Title = m_Title ?? this.transform.Child<Text>(TITLE_TEXT);
            m_Description = m_Description ?? this.transform.Child<Text>(DESC_TEXT);
            m_ExchangeAssetNum = m_ExchangeAssetNum ?? this.transform.Child<Text>(ASSET_NUM_TEXT);
        }
		
		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			if(Data != null && Data.ContainsKey("ExchangeProductMasterData"))
			{
				var epmd = (ExchangeProductMasterData)Data["ExchangeProductMasterData"];
				SetExchangeProductMasterData(epmd);
			}
		}
		
		public void SetExchangeProductMasterData(ExchangeProductMasterData epmd)
		{
			m_Title.SetText("x " + epmd.AssetNum);
			m_Description.SetText(epmd.Description);
            // A group id matching none of Coin, Ticket or Ruby leaves the cost text unchanged,
            // which is empty after Init.
            if (epmd.ExchangeAssetGroupId == (int)ExchangeProductMasterData.Type.Coin)
            {
                m_ExchangeAssetNum.SetText (epmd.ExchangeAssetNum.NumFormat () + " pt");
            }
            else if (epmd.ExchangeAssetGroupId == (int)ExchangeProductMasterData.Type.Ticket)
            {
                m_ExchangeAssetNum.SetText (epmd.ExchangeAssetNum.NumFormat () + " ticket");
            }
            else if (epmd.ExchangeAssetGroupId == (int)ExchangeProductMasterData.Type.Ruby)
            {
                m_ExchangeAssetNum.SetText (epmd.ExchangeAssetNum.NumFormat () + " ruby");
            }
		}
	}
}
