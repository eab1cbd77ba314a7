/*
 * Lists every language from the master data as a tappable setting item and sends the chosen one to
 * the server, reloading the login scene on success. Items are built one frame after Init and
 * rebuilt on each Resume. Each created object is tracked in m_loadObjList, so ClearObjects can
 * destroy the previous set before the next one is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuavoTo;

namespace QuavoTo
{
    public class ModalLanguage : GNUIModal
    {
        [SerializeField]
        Transform m_Content;

        private List<GameObject> m_loadObjList = new List<GameObject>();

		public override void Resume()
		{
			base.Resume();

			ClearObjects();
			LoadItems();
		}

		public override void Init()
		{
			base.Init();

			ClearObjects();
		}

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();

			LoadItems();
		}

		private void ClearObjects()
		{
			foreach (GameObject loadObj in m_loadObjList) {
				GameObject.Destroy (loadObj);
			}
			m_loadObjList.Clear();

		}

		private void LoadItems()
		{
			List<LanguageMasterData> languages = MasterDataManager.Instance.LanguageList;
			for (int i = 0, cnt = languages.Count; i < cnt; i++) {
				// Lines go only between items, so three languages give item, line, item, line,
				// item.
				if (i > 0) {
					AddLine();
				}

				// Declared inside the loop body, so each click handler captures its own language
				// rather than the last one.
				LanguageMasterData lmd = languages[i];
				AddSettingItem (lmd.Title, () => RequestLanguageSelect (lmd.LanguageId));
			}
		}

		private void RequestLanguageSelect (int languageId)
		{
			GNUIBase loading = GlobalSceneManager.ShowLoading (true);
			ApiManager.Instance.RequestLanguageSelect (languageId, () => {
				if(loading != null)
					loading.Hide ();

				// On success the login scene is reloaded; on failure only the loading overlay is
				// hidden and the modal stays open.
				GlobalSceneManager.ReloadLoginScene ();
			}, () => {
				if(loading != null)
					loading.Hide ();
			});
		}

		private void AddLine()
		{
			GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
			m_loadObjList.Add(line);
		}

		private void AddSettingItem(string title, Action cb = null)
		{
			IDictionary<string, object> param = new Dictionary<string, object>();
			param["title"] = title;
			param["OnClick"] = cb;
			GNUIBase gnUIBase = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, param);
			m_loadObjList.Add(gnUIBase.gameObject);
		}
    }
}
