/*
 * Builds the per-drama settings list inside a modal, using the DramaMasterData stored in Data. It
 * adds a progress-reset row when a prologue save exists, a delete row when the drama's package
 * assets exist, and a download-first toggle. Init clears old rows and reads the toggle's starting
 * value from user local data, and ExecuteAfterOneFrame then builds the rows. Every created row is
 * recorded in m_SettingObjList so ClearObjects can destroy it. Resume and the end of asset
 * deletion clear and rebuild the list, so rows appear or vanish as save data and assets change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalProductSetting : GNUIModal
	{
		/// <summary>
		/// Parent under which every row and separator prefab is instantiated.
		/// </summary>
		[SerializeField]
		private Transform m_Content;

		/// <summary>
		/// Current toggle state: seeded in Init, then overwritten and persisted by the toggle
		/// callback.
		/// </summary>
		private bool downloadAssetFirstFlg;

		/// <summary>
		/// Every GameObject this modal created, so a rebuild destroys the old rows instead of
		/// stacking duplicates.
		/// </summary>
		private List<GameObject> m_SettingObjList = new List<GameObject>();

		public override void Init ()
		{
			base.Init ();
			this.ClearObjects ();

			// Data must hold a DramaMasterData under this key, and every callback below reads the
			// same entry.
			var data = ((DramaMasterData)this.Data ["DramaMasterData"]);
			this.downloadAssetFirstFlg = SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsDownloadFirst (data.DramaId);
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			// Rows are built one frame after Init, once the base setup has run.
			this.LoadItems ();
		}

		private void ClearObjects ()
		{
			foreach (var obj in this.m_SettingObjList) {
				GameObject.Destroy (obj);
			}
			this.m_SettingObjList.Clear ();
		}

		public override void Resume ()
		{
			this.ClearObjects ();
			this.LoadItems ();
		}

		private void ResetPrologueProgress ()
		{
			// The reset runs only if the user confirms the message modal; the second, empty action
			// makes cancel do nothing.
			UIManager.ShowMessageModal (SingletonMonoBehaviour<MasterDataManager>.Instance.I18N ("EPISODE_DATA_RESET"), new System.Action (() => {
				var data = ((DramaMasterData)this.Data ["DramaMasterData"]);
				// Save existence is checked again at confirmation time, with the same arguments
				// LoadItems used to decide whether to show the row.
				if (SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData (data.DramaId, data.PrologueEpisodeId, 1)) {
					var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData (data.DramaId, data.PrologueEpisodeId, 1);
					if (null != saveData) {
						GNUIBase loading = GlobalSceneManager.ShowLoading (true);
						// The loading view is hidden in both the success and the error callback,
						// so a failed request still closes it.
						SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryReset (saveData, () => {
							if (null != loading) {
								loading.Hide ();
							}
						}, () => {
							if (null != loading) {
								loading.Hide ();
							}
						});
					}
				}
			}), new System.Action (() => {
			}));
		}

		private void DeleteDramaFile()
		{
			UIManager.ShowMessageModal (SingletonMonoBehaviour<MasterDataManager>.Instance.I18N ("DRAMA_DATA_DELETE"), new System.Action (() => {
				// Deletion runs as a coroutine so it can wait before closing the loading view.
				StartCoroutine(DeleteAssets());
			}), new System.Action (() => {
			}));
		}

		private System.Collections.IEnumerator DeleteAssets()
		{
			var loading = GlobalSceneManager.ShowLoading (false);
			var dmd = (DramaMasterData)this.Data ["DramaMasterData"];
			GameManager.DeleteAssets (dmd.PackageName);
			// Fixed half-second pause before the loading view is hidden and the list is rebuilt.
			yield return new WaitForSeconds (0.5f);
			if (loading != null) {
				loading.Hide ();
			}
			// Resume clears and rebuilds the rows, so the delete row disappears once ExistAssets
			// reports false.
			Resume ();
		}

		private void LoadItems()
		{
			var dmd = (DramaMasterData)this.Data ["DramaMasterData"];

			if (SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData (dmd.DramaId, dmd.PrologueEpisodeId, 1)) {
				// The label depends on the episode count; for example, a drama with 3 episodes
				// gets PROLOGUE_RESET and a single-episode drama gets EPISODE_RESET.
				var reset_str = dmd.EpisodeList.Count > 1 ? SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("PROLOGUE_RESET") : SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("EPISODE_RESET");
				this.AddSettingItem (reset_str, "Items/SettingItems/ResetItem", new System.Action (() => {
					this.ResetPrologueProgress ();
				}));
			}

			// This separator is added whether or not the reset row was.
			this.AddLine ();
			if (GameManager.ExistAssets (dmd.PackageName)) {
				this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("DATA_DELETE"), "Items/SettingItems/DeleteItem", new System.Action (() => {
					this.DeleteDramaFile();
				}));
	
				this.AddLine ();
			}

			// The toggle starts from downloadAssetFirstFlg, and each change is stored per DramaId
			// and saved to user local data immediately.
			this.AddSettingItemToggle (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("DOWNLOAD_ALL_FIRST"), "Items/SettingItems/DownloadAllItem", this.downloadAssetFirstFlg, new Action<bool> ((flg) => {
				this.downloadAssetFirstFlg = flg;
				SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.SetDownloadFirstFlg (dmd.DramaId, this.downloadAssetFirstFlg);
				SingletonMonoBehaviour<UserDataManager> .Instance.SaveUserLocalData();
			}));
		}

		private void AddLine( )
		{
			GameObject go = PrefabManager.LoadPrefab( "Items/LineItem", this.m_Content);
			this.m_SettingObjList.Add ( go );
		}

		private void AddSettingItem( string title, string item = "Items/SettingItem", System.Action cb = null)
		{
			var param = new Dictionary<string, object> {
				{ "title", title },
				{ "OnClick", cb }
			};
			GNUIBase ui = GNUIManager.LoadUIBase ( item, this.m_Content, param, true );
			this.m_SettingObjList.Add ( ui.gameObject );
		}

		private void AddSettingItemToggle( string title, string item, bool toggleVar, System.Action<bool> cb = null)
		{
			var param = new Dictionary<string, object> ();

			GNUIBase ui = GNUIManager.LoadUIBase ( item, this.m_Content, param, true );

			// The item prefab must contain a Toggle. Its isOn is set before the listener below is
			// attached, so seeding the stored value does not call cb and re-save it.
			var tgl = ui.GetComponentInChildren<Toggle>();
			tgl.isOn = toggleVar;


			param.Add( "title", title);
			// OnClick reports the toggle's current isOn, so a click and a value change both reach
			// cb with the same state.
			param.Add( "OnClick", new System.Action(() =>{
				if(cb !=null){
					cb (tgl.isOn);
				}
			}));

			tgl.onValueChanged.AddListener((newVal) => {
				if(cb !=null){
					cb (newVal);
				}
			});

			this.m_SettingObjList.Add ( ui.gameObject );
		}
	}
}
