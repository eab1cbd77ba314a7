/*
 * Fills a list with one clickable row per chapter of the currently saved episode, each row
 * followed by a separator, and restarts play at the chapter that was clicked. Init clears the
 * rows, and ExecuteAfterOneFrame builds them one frame later. Resume clears the rows and builds
 * them again. Every spawned object is recorded in m_SettingObjList so that ClearObjects can
 * destroy all of them. A click asks ApiManager to open that chapter, then reloads the save for the
 * same drama, episode and slot and starts the game with GameManager's loaded drama data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
    public class ModalChapterList : GNUIModal
    {
        /// <summary>
        /// Parent under which every row and separator prefab is instantiated.
        /// </summary>
        [SerializeField]
        private Transform m_Content;
        /// <summary>
        /// Holds every row and separator this modal spawns. ClearObjects destroys and empties it,
        /// so an object put under m_Content without being recorded here would survive a rebuild.
        /// </summary>
        private List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Init ()
		{
			base.Init();
			ClearObjects();
		}
		public override void ExecuteAfterOneFrame ()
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
		/// Clearing before loading keeps each chapter row from being added twice when the modal is
		/// resumed.
		/// </summary>
		public override void Resume()
		{
			ClearObjects();
			LoadItems();
		}

        /// <summary>
        /// The loading overlay is hidden on both success and failure. Only success reloads the save
        /// and starts the game, so a failed request leaves the list open.
        /// </summary>
        private void ChangeChapter(UserSaveData saveData, ChapterManifest chap)
        {
            var dramaId = saveData.DramaId;
            var episodeId = saveData.EpisodeId;
            var storyId = saveData.StoryId;

            var loading = GlobalSceneManager.ShowLoading();
            SingletonMonoBehaviour<ApiManager>.Instance.RequestDummyUserStoryOpen(dramaId, episodeId, chap.ChapterId, saveData.SaveSlot, () =>
            {
                if (loading != null) loading.Hide();
                // The save is read again after the server call rather than reusing the captured
                // saveData, so StartGame gets the record as it stands after the open.
                saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, saveData.SaveSlot);
                SingletonMonoBehaviour<GameManager>.Instance.StartGame(SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData, saveData, null, null);
            }, () =>
            {
                if (loading != null) loading.Hide();
            });
        }

		#region PRIVATE
		
		/// <summary>
		/// Does nothing when no save is loaded or when no manifest episode has an EpisodeId equal
		/// to saveData.StoryId. For an episode with three chapters, six objects are created: three
		/// rows, each followed by a separator.
		/// </summary>
		private void LoadItems()
		{
            var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData;
            if (saveData == null) return;

            var manifest = SingletonMonoBehaviour<GameManager>.Instance.Engine.Manifest;
            EpisodeManifest episode = SingletonMonoBehaviour<GameManager>.Instance.Engine.Manifest.Episodes.Find(e => e.EpisodeId == saveData.StoryId);
            if(episode != null)
            {
                episode.Chapters.ForEach(chap =>
                {
                    // Each row's click opens the chapter it was built for, using the same
                    // saveData.
                    AddSettingItem(chap.Name, () => { ChangeChapter(saveData, chap); });
                    AddLine();
                });
            }            

		}
		
		private void AddLine()
		{
			var go = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
			m_SettingObjList.Add (go);
		}
		/// <summary>
		/// Hands the title and the click callback to the SettingItem prefab through the option keys
		/// "title" and "OnClick". cb may be null.
		/// </summary>
		private void AddSettingItem(string title, System.Action cb = null)
		{  
			// 設定アイテムの初期化
			var option = new Dictionary<string, object> ();
			option ["title"] = title;
			option ["OnClick"] = cb;
			
			// 設定アイテムに設定
			var itemBase = GNUIManager.LoadUIBase ("Items/SettingItem", m_Content, option);
			m_SettingObjList.Add (itemBase.gameObject);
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
			var option = new Dictionary<string, object> ();
			var itemBase = GNUIManager.LoadUIBase ("Items/SettingItemToggle", m_Content, option);
			var tgl = itemBase.GetComponentInChildren<Toggle>();
			tgl.isOn = toggleVar;
			option ["title"] = title;
			// OnClick reports the toggle's current isOn, and the listener below reports each new
			// value, so cb receives a bool from both paths.
			option ["OnClick"] = new System.Action(() => {
				if(cb != null) cb(tgl.isOn);
			});
			
			// トグルボタンの値を変更したときのコールバック
			tgl.onValueChanged.AddListener((newVal) => { 
				if(cb != null) cb(newVal);
			});
			
			// 設定アイテムに設定
			m_SettingObjList.Add (itemBase.gameObject);
		}
		
		#endregion
    }
}
