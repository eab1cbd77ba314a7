/*
 * Lets the user pick a language from a dropdown and submits it, reloading the login scene on
 * success. Show adds this component at runtime to a loaded prefab rather than finding it already
 * in a scene. LoadUI fills the dropdown and routes each button whose name begins with "Btn" to the
 * method named by the rest, so a button named BtnSelect runs Select and one named BtnClose runs
 * Close.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using QuavoTo;

namespace QuavoTo
{
	public class ModalLanguageIndividual : GNUIModal
	{
		private Dropdown langsDropDown;
		private Action onClose;

		public override void Init()
		{
			base.Init();

			LoadUI();
		}

		private void LoadUI () {
			//set up language dropdown box
			langsDropDown = GetComponentInChildren<Dropdown>();
			langsDropDown.options = MasterDataManager.Instance.LanguageList.Select(language => {
				return new Dropdown.OptionData(language.Title);
			}).ToList();
			// Preselects the user's current language; List.FindIndex yields -1 when no entry
			// matches.
			langsDropDown.value = MasterDataManager.Instance.LanguageList.FindIndex(lang => { return lang.LanguageId == UserDataManager.Instance.UserStatus.LanguageId; });


			//set up listeners for buttons
			Button[] buttons = gameObject.GetComponentsInChildren<Button> ();
			buttons.ForEach (button => {
				Button _button = button;
				button.onClick.AddListener(() => {
					iTween.PunchScale (_button.gameObject, new Vector3 (0.8f, 0.5f, 0f), 0.4f);
					//find target
					if(_button.name.Left(3) == "Btn") {
						// MonoBehaviour.Invoke looks the method up by name, so the private Select
						// and Close methods are reachable this way.
						this.Invoke(_button.name.Substring(3), 0.0f);
					}
				});
			});
		}


		void Close() {
			Hide(() => {
				if (onClose != null) onClose ();
			});
		}

		private void RequestLanguageSelect (int languageId)
		{
			GNUIBase loading = GlobalSceneManager.ShowLoading (true);
			ApiManager.Instance.RequestLanguageSelect (languageId, () => {
				if(loading != null)
					loading.Hide ();

				GlobalSceneManager.ReloadLoginScene ();
			}, () => {
				if(loading != null)
					loading.Hide ();
			});
		}

		void Select() {
			// The options were built in LanguageList order, so the selected index maps straight
			// back to the same entry.
			LanguageMasterData lang = MasterDataManager.Instance.LanguageList [langsDropDown.value];
			RequestLanguageSelect (lang.LanguageId);
		}

		#region Public methods
		public static void Show(Action onClose = null) {
			Transform parent = GameManager.Instance.IsInGame ? GameUIManager.Instance.ModalWrap : UIManager.Instance.m_ModalObj;
			PrefabManager.LoadPrefab (ModalName.MODAL_LANGUAGE, parent, instance => {
				ModalLanguageIndividual m = instance.AddComponent<ModalLanguageIndividual>();

				// Stored before the modal is shown so that Close can report back once hiding
				// finishes.
				if(onClose != null) m.onClose = onClose;

				if(GameManager.Instance.IsInGame)
					GameUIManager.ShowModal (m , null, null);
				else 
					UIManager.ShowModal (m, null, null);

			});
		}
		#endregion
	}
}
