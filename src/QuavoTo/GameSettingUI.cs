/*
 * Builds the rows of a settings modal under m_Content: a rename row, and in debug builds four more
 * rows for auto play, chapter change, jump command and a debug-info toggle, with a separator line
 * after each row. Init clears old rows and stops auto play, the rows are first built one frame
 * later, and Resume rebuilds them. Every row and line spawned is recorded in m_SettingObjList,
 * which lets ClearObjects destroy them all before the next build so rows do not pile up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace QuavoTo
{
    public class GameSettingUI : GNUIModal
    {
        [SerializeField]
        Transform m_Content;

        /// <summary>
        /// Holds every row and separator that LoadItems spawns. Anything added to m_Content without
        /// being recorded here would survive ClearObjects.
        /// </summary>
        List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Init()
        {
            base.Init();
            ClearObjects();
            // Opening the modal stops any running auto play.
            SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // Rows are built here rather than in Init, so they appear one frame after the modal
            // opens.
            LoadItems();
        }

        void ClearObjects()
        {
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            // Emptying the list after destroying stops a second ClearObjects from touching
            // destroyed objects again.
            m_SettingObjList.Clear();
        }

        public override void Resume()
        {
            // A full rebuild makes the toggle row read the current ShowDebugInfo value again.
            ClearObjects();
            LoadItems();
        }

        public void OpenNameSetting()
        {
            StartCoroutine(GameUIManager.OpenInputNickName(true));
        }

        void LoadItems()
        {
            AddSettingItem(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("SETTING_NAME"),
                "Items/SettingItems/RenameItem",
                () =>
                {
                    OpenNameSetting();
                });
            AddLine();
            if (SingletonMonoBehaviour<DebugManager>.Instance.IsDebugBuild)
            {
                AddSettingItem(
                    "AUTO",
                    "Items/SettingItem",
                    () =>
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.Auto();
                        // Init stopped auto play, so this row restarts it and then closes the
                        // modal.
                        Hide();
                    });
                AddLine();

                AddSettingItem(
                    "CHAPTER CHANGE",
                    "Items/SettingItem",
                    () =>
                    {
                        GameUIManager.ShowModal(ModalName.MODAL_CHAPTER_LIST, null);
                    });
                AddLine();

                AddSettingItem(
                    "JUMP TO",
                    "Items/SettingItem",
                    () =>
                    {
                        StartCoroutine(GameUIManager.OpenInputJumpCommand());
                    });
                AddLine();
         
                AddSettingItemToggle(
                    "SHOW DEBUG INFO",
                    SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo,
                    "Items/SettingItemToggle",
                    (newVal) =>
                    {
                        // The flag and the debug UI object are set together so they stay in step.
                        SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo = newVal;
                        SingletonMonoBehaviour<GameUIManager>.Instance.InGameDebugUI.gameObject.SetActive(newVal);
                    });
                AddLine();
            }
        }

        void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(line);
        }

        void AddSettingItem(string title, string item = "Items/SettingItem", Action cb = null)
        {
            // The row prefab gets its label under "title" and its click action under "OnClick"; cb
            // may be null.
            var _dict = new Dictionary<string, object>()
            {
                { "title", title },
                { "OnClick", cb }
            };
            var obj = GNUIManager.LoadUIBase(item, m_Content, _dict);
            m_SettingObjList.Add(obj.gameObject);
        }

        void AddSettingItemToggle(string title, bool toggleVar, string item = "Items/SettingItemToggle", Action<bool> cb = null)
        {
            var _dict = new Dictionary<string, object>()
            {
            };
            var obj = GNUIManager.LoadUIBase(item, m_Content, _dict);
            var tgl = obj.GetComponentInChildren<UnityEngine.UI.Toggle>();
            // isOn is set before the listener below is added, so showing the initial value does
            // not call cb.
            tgl.isOn = toggleVar;
            _dict.Add("title", title);
            // The click action reads tgl.isOn when it runs, not when the row was built.
            _dict.Add("OnClick", new Action(() =>
            {
                if (cb != null)
                    cb(tgl.isOn);
            }));
            // Each value change passes the new value to cb; a null cb is ignored here too.
            tgl.onValueChanged.AddListener((newVal) =>
            {
                if (cb != null)
                    cb(newVal);
            });
            m_SettingObjList.Add(obj.gameObject);
        }
    }
}
