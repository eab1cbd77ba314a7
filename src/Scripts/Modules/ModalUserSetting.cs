/*
 * Builds the user settings list inside m_Content and rebuilds it on Resume. Every row or divider
 * created is recorded in m_SettingObjList so that ClearObjects can destroy it before the next
 * build. Init clears the list, and the items load one frame later. The list shows the user's
 * identifier as a row that copies it to the clipboard and confirms with a modal, followed by a
 * divider line.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalUserSetting : GNUIModal
    {
        [SerializeField]
        private Transform m_Content;
        private List<GameObject> m_SettingObjList = new List<GameObject>();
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
            foreach (GameObject settingObj in m_SettingObjList)
            {
                Destroy(settingObj);
            }
            m_SettingObjList.Clear();
        }

        public override void Resume()
        {
            ClearObjects();
            LoadItems();
        }

        private void LoadItems()
        {
            string ownId = "ID : " + UserDataManager.Instance.UserStatus.identifier;
            AddSettingItem(ownId, () => {
                // TextEditor serves here only as a clipboard helper: SelectAll then Copy puts the
                // identifier on the system clipboard.
                TextEditor textEditor = new TextEditor();
                textEditor.text = UserDataManager.Instance.UserStatus.identifier;
                textEditor.SelectAll();
                textEditor.Copy();
                GlobalSceneManager.ShowConfirmModal(MasterDataManager.Instance.I18N("USER_ID_COPY_COMPLETE"), () => { });
            });

            AddLine();
        }

        private void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content, null);
            m_SettingObjList.Add(line);
        }

        private void AddSettingItem(string title, System.Action cb = null)
        {
            Dictionary<string, object> datum = new Dictionary<string, object>();
            datum["title"] = title;
            datum["OnClick"] = cb;
            GNUIBase item = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, datum);
            m_SettingObjList.Add(item.gameObject);
        }

        /// <summary>
        /// The toggle's initial state is set from toggleVar before the listener is attached, so
        /// that assignment does not invoke cb.
        /// </summary>
        private void AddSettingItemToggle(string title, bool toggleVar, System.Action<bool> cb = null)
        {
            Dictionary<string, object> datum = new Dictionary<string, object>();
            GNUIBase item = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, datum);
            Toggle tgl = item.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;
            datum["title"] = title;
            datum["OnClick"] = new System.Action(() => {
                if (cb != null)
                {
                    cb(tgl.isOn);
                }
            });
            // cb receives the new state on each change, while the OnClick entry reports the
            // toggle's current state instead.
            tgl.onValueChanged.AddListener((bool newVal) => {
                if (cb != null)
                {
                    cb(newVal);
                }
            });
            m_SettingObjList.Add(item.gameObject);
        }
    }
}
