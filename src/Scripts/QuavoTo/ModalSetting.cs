/*
 * Builds the app-wide settings list: the user settings row, a language row when more than one
 * language exists, rows that open external pages, a contact row that carries the user's
 * identifier, and a debug row in debug builds. Separator prefabs go between the rows. Init
 * destroys rows from a previous showing, and ExecuteAfterOneFrame builds them again. Every created
 * object is tracked in m_SettingObjList for that cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalSetting : GNUIModal
	{
		[SerializeField]
		private Transform m_Content;

		/// <summary>
		/// Holds every row and separator created, so ClearObjects can destroy them on the next
		/// Init.
		/// </summary>
		private List<GameObject> m_SettingObjList = new List<GameObject>();

		public override void Init ()
		{
			base.Init ();
			// Clearing in Init means reopening the modal starts from an empty list before
			// LoadItems runs one frame later.
			this.ClearObjects ();
		}

		public override void ExecuteAfterOneFrame ()
		{
			base.ExecuteAfterOneFrame ();
			this.LoadItems ( false );
		}

		private void ClearObjects()
		{
			foreach (var obj in this.m_SettingObjList) {
				GameObject.Destroy (obj);
			}
			this.m_SettingObjList.Clear ();
		}

		private void LoadItems(bool debugOpts=false)
		{
			// ユーザー情報画面
			this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("USER_SETTING_TITLE"), "Items/SettingItems/UserSettingItem", new System.Action (() => {
				// Each modal-opening row passes no data and the same final flag to
				// UIManager.ShowModal.
				UIManager.ShowModal(ModalName.MODAL_USER_SETTING, null, null, true);
			}));

			// 言語設定
			if (SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList.Count > 1) {
				this.AddLine ();
				// The row label is looked up with the user's current LanguageId as an extra
				// argument.
				this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("SETTING_LANGUAGE", SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId),"Items/SettingItems/LanguageItem",new System.Action (() => {
					UIManager.ShowModal(ModalName.MODAL_LANGUAGE, null, null, true);
				}));
			}

			this.AddLine ();
			// Rows from here on open external pages through Application.OpenURL, which hands the
			// address to the operating system.
			this.AddSettingItem("Facebook", "Items/SettingItems/FacebookItem", new System.Action (() => {
				Application.OpenURL ("https://www.facebook.com/examplestudio");
			}));


			this.AddLine ();
			this.AddSettingItem("Instagram", "Items/SettingItems/InstagramItem", new System.Action (() => {
				Application.OpenURL ("https://www.instagram.com/examplestudio");
			}));

			this.AddLine ();

			this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("TERMS_TITLE"), "Items/SettingItems/TermsItem", new System.Action (() => {
                Application.OpenURL("https://www.studio.example/ja/terms");
			}));

			this.AddLine ();
			this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("PRIVACY_POLICY_TITLE"), "Items/SettingItems/PrivacyPolicyItem", new System.Action (() => {
                Application.OpenURL("https://www.studio.example/en/privacy-poilicy");
			}));

			this.AddLine ();
			this.AddSettingItem (SingletonMonoBehaviour<MasterDataManager> .Instance.I18N ("CONTACT_TITLE"), "items/SettingItems/ContactItem", new System.Action (() => {
				// The user's identifier is appended to the support query string, so the page
				// opened is tied to this user.
				Application.OpenURL ("https://support.studio.example/?user_id=" + SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.identifier);
			}));

			this.AddLine ();

			// The debug row and its trailing separator exist only when DebugManager reports a
			// debug build.
			if (SingletonMonoBehaviour<DebugManager> .Instance.IsDebugBuild) {
				this.AddSettingItem ( "Debug Options", "Items/SettingItem", new System.Action (() => {
					UIManager.ShowModal(ModalName.MODAL_DEBUG, null, null, true);
				}));

				this.AddLine ();
			}
		}

		private void AddLine( )
		{
			GameObject go = PrefabManager.LoadPrefab( "Items/LineItem", this.m_Content);
			this.m_SettingObjList.Add ( go );
		}

		/// <summary>
		/// item defaults to the generic row prefab, and cb is placed under OnClick even when it is
		/// null.
		/// </summary>
		private void AddSettingItem( string title, string item = "Items/SettingItem", System.Action cb = null)
		{
			var param = new Dictionary<string, object> {
				{ "title", title },
				{ "OnClick", cb }
			};
			GNUIBase ui = GNUIManager.LoadUIBase ( item, this.m_Content, param, true );
			this.m_SettingObjList.Add ( ui.gameObject );
		}

		private void AddSettingItemToggle( string title, ref bool toggleVar, System.Action cb = null)
		{
			var param = new Dictionary<string, object> {
				{ "title", title },
				{ "OnClick", cb }
			};
			GNUIBase ui = GNUIManager.LoadUIBase ("Items/SettingItemToggle", this.m_Content, param, true );
			this.m_SettingObjList.Add ( ui.gameObject );
		}
	}
}
