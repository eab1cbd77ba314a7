/*
 * Shows a survey modal whose rows come from a comma-separated param. Each row is rated by clicking
 * one of its toggles, and the ratings are posted with drama, episode and chapter ids to the API.
 * Init remaps the prefab, and Load runs a frame later to fill the title, description and rows from
 * Data. Submit and Cancel both hide the modal and then pass a success flag to the optional onrated
 * callback.
 */
using QuavoTo.Extension;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalSurvey : GNUIModal
    {
		const string TEXT_TITLE = "TextTitle";
		const string TEXT_DESC = "TextDesc";
		const string ITEMS_CONT = "ItemsCont";
		const string ITEM = "Item";
		const string ITEM_LABEL = "ItemLabel";
		const string BTN_OK = "BtnOk";
		const string BTN_CANCEL = "BtnCancel";
		const string BTN_LINK_REVIEW = "LinkReview";

		Text m_title;
		Text m_desc;
		Transform m_content;
		Transform m_baseItem;

		private Action<bool> OnRated;

		private SurveyRequest survey;

		private GNUIBase loading;

		/// <summary>
		/// Rating per item key; a new row starts at 0 and becomes the sibling index of the last
		/// toggle clicked.
		/// </summary>
		private Dictionary<string, int> itemList = new Dictionary<string, int>();

		public override void Init()
		{
			base.Init();

			Remap();
		}

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();

			Load();

		}

		public override void Remap()
		{
			m_title = transform.Child<Text>(TEXT_TITLE);
			m_desc = transform.Child<Text>(TEXT_DESC);
			m_content = transform.Child(ITEMS_CONT);
			m_baseItem = m_content.Child(ITEM);
			m_baseItem.gameObject.SetActive(false);
			// The hidden template is moved out of ItemsCont so that Clear's DestroyChildren on the
			// container does not destroy it.
			m_baseItem.parent = m_content.parent;

			transform.Child<Button>(BTN_OK).onClick.AddListener(Submit);
			transform.Child<Button>(BTN_CANCEL).onClick.AddListener(Cancel);
			transform.Child<Button>(BTN_LINK_REVIEW).onClick.AddListener(AddReview);
		}

		public void AddReview()
        {
			DeviceUtil.OpenStoreUrl();
		}

		public void Clear()
        {
			itemList.Clear();
			m_content.DestroyChildren();
		}

		/// <summary>
		/// Star-style rating: clicking the toggle at sibling index 2 stores 2 for its row and turns
		/// on toggles 0 to 2 under that parent, turning the rest off.
		/// </summary>
		void OnChange(Toggle toggle)
        {
			var idx = toggle.transform.GetSiblingIndex();
			itemList[toggle.transform.name] = toggle.transform.GetSiblingIndex();
			toggle.transform.parent.GetComponentsInChildren<Toggle>().ForEachWithIndex((t, i) => {
				t.isOn = i <= idx;
			});
		}

		public void AddItem(string label, string name)
        {
			if (itemList.ContainsKey(name))
				return;
			Transform t = Instantiate(m_baseItem, new Vector3(), Quaternion.identity, m_content);

			t.Child<Text>(ITEM_LABEL).text = label;

			// Every toggle in the row takes the row's key as its name, which OnChange uses to find
			// the itemList entry.
			t.GetComponentsInChildren<Toggle>(true).ForEach(toggle => {
				toggle.name = name;
				
				EventTrigger.Entry entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerClick;

				entry.callback.AddListener((x) => {
					OnChange(toggle);
				});

				toggle.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
			});

			itemList.Add(name, 0);

			t.gameObject.SetActive(true);

		}

		/// <summary>
		/// Leaves dst unchanged when the key is absent, so missing ids keep their defaults.
		/// </summary>
		void FillValue<T>(ref T dst, string key, ReadOnlyDictionary<string, object> dic)
        {
			if (!dic.ContainsKey(key))
				return;
			dst = (T)dic[key];
		}

		void OnSubmitFinish(bool success)
        {
			if (loading != null)
				loading.Hide();

			Hide(() => {
				if (OnRated != null)
					OnRated(success);
			});
		}

		public void Submit()
		{
			SurveyRequest req = new SurveyRequest();
			// The request holds the same itemList instance, so the ratings sent are whatever the
			// toggles last set.
			req.data = itemList;
			FillValue(ref req.drama_id, "drama_id", Data);
			FillValue(ref req.episode_id, "episode_id", Data);
			FillValue(ref req.chapter_id, "chapter_id", Data);
			FillValue(ref req.desc, "desc", Data);

			loading = GlobalSceneManager.ShowLoading(true);

			ApiManager.Instance.RequestSurvey(req,
					() => {
						OnSubmitFinish(true);
					},
					() =>
					{
						OnSubmitFinish(false);
					}
			);
		}

		public void Cancel()
		{
			Hide(() => {
				if (OnRated != null)
					OnRated(false);
			});
		}

		public void Load()
		{
			Clear();
			m_title.text = (string)Data["title"];
			m_desc.text = (string)Data["desc"];
			string param = string.Empty;
			FillValue(ref param, "param", Data);

			if (!string.IsNullOrEmpty(param))
			{
				// Each piece becomes one row, labelled with its FirstCharToUpper form and keyed by
				// the raw text; repeated names are skipped by AddItem.
				param.Split(',').ForEach(item => AddItem(item.FirstCharToUpper(), item));
			}

			FillValue(ref OnRated, "onrated", Data);
		}

		public static void Show(Dictionary<string, object> data)
		{
			// Opens through the in-game modal manager during play, and otherwise through the menu
			// UI manager.
			if (GameManager.Instance.IsInGame)
				GameUIManager.ShowModal<ModalSurvey>(ModalName.MODAL_SURVEY, data);
			else
				UIManager.ShowModal<ModalSurvey>(ModalName.MODAL_SURVEY, data);
		}


		public static void Show(string title, string desc, string param, Action<bool> OnRated = null)
		{
			var data = new Dictionary<string, object>();
			data.Add("param", param);
			// The ids come from the currently loaded save, so this overload needs one to be
			// loaded.
			data.Add("drama_id", GameManager.Instance.LoadedSaveData.DramaId);
			data.Add("episode_id", GameManager.Instance.LoadedSaveData.EpisodeId);
			data.Add("chapter_id", GameManager.Instance.LoadedSaveData.ChapterId);
			data.Add("title", title);
			data.Add("desc", desc);
			data.Add("onrated", OnRated);
			Show(data);
		}



	}
}
