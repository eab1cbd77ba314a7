/*
 * Lists every command of GameManager's active thread as a clickable row, wraps the current
 * command's text in a color tag, and resumes the game at whichever command is clicked. Rows are
 * built one frame after Init and rebuilt on Resume. Every spawned object is recorded in
 * m_SettingObjList so that ClearObjects can destroy it. With no active thread or no command list,
 * the list stays empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
    public class ModalCommandList : GNUIModal
    {
        [SerializeField]
        private Transform m_Content;
        private List<GameObject> m_SettingObjList = new List<GameObject>();

        #region PROPERTY

        /// <summary>
        /// Falls back to an empty list when there is no active thread or its Commands is null, so
        /// LoadItems can loop without null checks.
        /// </summary>
        List<Command> CMDS { get { return (SingletonMonoBehaviour<GameManager>.Instance.ActiveThread != null && SingletonMonoBehaviour<GameManager>.Instance.ActiveThread.Commands != null) ? SingletonMonoBehaviour<GameManager>.Instance.ActiveThread.Commands : new List<Command>(); } }
        /// <summary>
        /// Returns 1 when there is no active thread; CMDS is then empty, so no row is highlighted.
        /// </summary>
        int CCMDID { get { return (SingletonMonoBehaviour<GameManager>.Instance.ActiveThread != null) ? SingletonMonoBehaviour<GameManager>.Instance.ActiveThread.CommandId : 1; } }

        #endregion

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

        /// <summary>
        /// 設定アイテムをすべて削除する
        /// </summary>
        private void ClearObjects()
        {
            // 設定アイテムの削除
            foreach (var go in m_SettingObjList)
            {
                Destroy(go);
            }
            m_SettingObjList.Clear();
        }

        /// <summary>
        /// Clearing before loading keeps the rows from doubling on each resume.
        /// </summary>
        public override void Resume()
        {  
            ClearObjects();
            LoadItems();
        }

        #region PRIVATE

        /// <summary>
        /// CCMDID is read from GameManager again for every command. For the current command, a
        /// ToString() of X gives the title &lt;color=#FF1B00&gt;X&lt;/color&gt;; other commands
        /// show their plain text.
        /// </summary>
        private void LoadItems()
        {
            foreach (var cmd in CMDS)
            {
                string str = string.Empty;
                if (CCMDID == cmd.Id) str += "<color=#FF1B00>";
                str += cmd.ToString();
                if (CCMDID == cmd.Id) str += "</color>";
                // Clicking a row calls ResumeGame with that command's Id.
                AddSettingItem(str, () =>
                {
                    SingletonMonoBehaviour<GameManager>.Instance.ResumeGame(cmd.Id);
                });
            }


        }

        private void AddLine()
        {
            var go = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(go);
        }
        /// <summary>
        /// Hands the title and the callback to the SettingItem prefab through the "title" and
        /// "OnClick" option keys.
        /// </summary>
        private void AddSettingItem(string title, System.Action cb = null)
        {
            // 設定アイテムの初期化
            var option = new Dictionary<string, object>();
            option["title"] = title;
            option["OnClick"] = cb;

            // 設定アイテムに設定
            var itemBase = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, option);
            m_SettingObjList.Add(itemBase.gameObject);
        }

        /// <summary>
        ///  トグル付きセッティングアイテムを追加する
        /// </summary>
        /// <param name="title">アイテムに表示するタイトル</param>
        /// <param name="toggleVar">トグルの初期値</param>
        /// <param name="cb">適用するコールバック（ブール値の受け取れるもの）</param>
        private void AddSettingItemToggle(string title, bool toggleVar, System.Action<bool> cb = null)
        {
            // 設定アイテムの初期化
            var option = new Dictionary<string, object>();
            var itemBase = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, option);
            var tgl = itemBase.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;
            option["title"] = title;
            // cb receives the current isOn through OnClick and every new value through
            // onValueChanged.
            option["OnClick"] = new System.Action(() =>
            {
                if (cb != null) cb(tgl.isOn);
            });

            // トグルボタンの値を変更したときのコールバック
            tgl.onValueChanged.AddListener((newVal) =>
            {
                if (cb != null) cb(newVal);
            });

            // 設定アイテムに設定
            m_SettingObjList.Add(itemBase.gameObject);
        }

        #endregion
    }
}
