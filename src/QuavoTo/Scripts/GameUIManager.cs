/*
 * Runs the game scene's UI: persistent components under UIWrap, and a stack of modals under
 * ModalWrap. Modals are tracked in m_modals, keyed by an increasing Order. Every ShowModal
 * overload loads a prefab into ModalWrap and hands it to ShowModal(GNUIModal). That method assigns
 * the next order, optionally hides the other modals, initialises the new one, applies its camera
 * overlay and blocks input to the main canvas. HideModal and CloseAllModals undo this and restore
 * input once no modal remains. Text-box visibility is derived from the TextBoxHidden and Paused
 * flags. The UI stays inactive from Start until Activate(true) is called.
 */
using UnityEngine;
using UnityEngine.UI;
using QuavoTo.V1;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityStandardAssets.ImageEffects;

namespace QuavoTo
{
	public class GameUIManager : SingletonMonoBehaviour<GameUIManager>, GlobalSceneManager.IModalInterface
	{
		// 모달 관리 레이어
		[SerializeField]
		private Transform UIWrap;
		[SerializeField]
		public Transform ModalWrap;
		[SerializeField]
		public Camera UICamera;
		[SerializeField]
		private Transform m_CanvasObj;

		/// <summary>
		/// Set to true by every UIHidden assignment.
		/// </summary>
		private bool m_firstVisibleSetup = false;

		/// <summary>
		/// spine의 민감한 컨트롤을 하지 않는다면 해당 프로퍼티를 변경할 것
		/// </summary>
		public GameTextUI GameText { get; set; }
		public GameUI GameUI { get; set; }
		public InGameDebugUI InGameDebugUI { get; set; }
		public PopupUI Popup { get; set; }
		public LoadingUI Loading { get; set; }
		public FadeScreenUI FadeScreen { get; set; }
		public CharacterCustomizationUI CharacterCustomizationUI { get; set; }
		/// <summary>
		/// Open modals keyed by their Order; the highest key is treated as the top modal.
		/// </summary>
		private IDictionary<int, GNUIBase> m_modals = new Dictionary<int, GNUIBase>();

		/// <summary>
		/// The text box is hidden until TextBoxHidden is set to false.
		/// </summary>
		private bool m_textBoxHidden = true;
		private bool m_UIHidden = true;
		private bool m_paused = false;
		/// <summary>
		/// Last visibility applied to GameText, so that Open or Hide runs only when the state
		/// actually changes.
		/// </summary>
		private bool m_textBoxVisible = false;

		//게임 진행속도를 가속화/감속화 할 때 오브젝트에게 알림
		//Object에 알림을 받을 스크립트를 넣어서 이것을 addlistener해주면 끝
		public UnityEvent OnDramaAccelerateStops = new();
		public UnityEvent OnDramaAccelerate = new();

		private void Start()
		{
			// Starts with the UI camera off, the modal layer transparent and canvas raycasts
			// blocked.
			Activate(false);

			// 모달 인터페이스 제공
			GlobalSceneManager.RegisterModalInterface(this);

            DeviceUtil.ApplySafeArea(ModalWrap);
            DeviceUtil.ApplySafeArea(UIWrap);
            
            var uiCanvasScalers = this.GetComponentsInChildren<CanvasScaler>(true);
            // The true argument includes inactive children. Portrait builds match on height (1)
            // and landscape builds on width (0) against the configured reference resolution.
            uiCanvasScalers.ForEach(cs => {
                //decide upon the correct base screen for the given platform
                var manager = SingletonMonoBehaviour<GameManager>.Instance;
                cs.referenceResolution = manager.individualConfig.defaultResolution;
                cs.matchWidthOrHeight = manager.individualConfig.isPortrait ? 1f : 0f;
            });
		}

		public void Activate(bool value)
		{
			this.UICamera.enabled = value;
			// EnableModal changes only alpha and interactable; this method sets raycast blocking
			// on the main canvas separately.
			GameUIManager.EnableModal(value);

			this.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = value;
		}

		public static void EnableModal(bool enabled)
		{
			CanvasGroup canvasGroup = GameUIManager.Instance.ModalWrap.GetComponent<CanvasGroup>();
			canvasGroup.alpha = enabled ? 1f : 0f;
			canvasGroup.interactable = enabled;
		}

		public void Clear()
		{
			GameUIManager.Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
			// Destroys every loaded component and modal and drops the references. A later
			// LoadComponents then sees them as missing and loads them again.
			this.UIWrap.DestroyChildren();

			this.ModalWrap.DestroyChildren();

			GameUIManager.Instance.m_modals.Clear();

			this.GameText = null;
			this.GameUI = null;
			this.Popup = null;
			this.Loading = null;
			this.FadeScreen = null;
			this.InGameDebugUI = null;
		}

		public bool TextBoxHidden
		{
			get
			{
				return m_textBoxHidden;
			}

			set
			{
				m_textBoxHidden = value;
				// The text box is shown only when it is neither hidden nor paused, so both setters
				// go through the same recompute.
				UpdateTextBoxVisible();
			}
		}

		public bool UIHidden
		{
			get
			{
				return m_UIHidden;
			}

			set
			{
				m_UIHidden = value;
				UpdateUIVisible();
				this.m_firstVisibleSetup = true;
			}
		}

		public bool FirstVisibleSetup
		{
			get
			{
				return this.m_firstVisibleSetup;
			}
			set
			{
				this.m_firstVisibleSetup = value;
			}
		}

		public bool Paused
		{
			get
			{
				return this.m_paused;
			}
			set
			{
				this.m_paused = value;
				UpdateTextBoxVisible();
			}
		}

		private void UpdateTextBoxVisible()
		{
			// GameUI.visible is written on every call, even when the text box state is unchanged.
			// UpdateUIVisible writes the same property from UIHidden, so whichever runs last wins.
			bool textBoxVisible = !m_textBoxHidden && !m_paused;
			if (GameUIManager.Instance.GameUI != null)
			{
				GameUIManager.Instance.GameUI.visible = textBoxVisible;
			}
			if (m_textBoxVisible == textBoxVisible)
			{
				return;
			}

			// GameText must be loaded whenever the computed state differs from the cached one.
			if (textBoxVisible)
			{
				this.GameText.Open();
			}
			else
			{
				this.GameText.Hide();
			}

			m_textBoxVisible = textBoxVisible;
		}

		public void UpdateUIVisible()
		{
			bool visible = !m_UIHidden;
			// Unity's bool conversion treats a destroyed GameUI as missing too.
			if (!this.GameUI)
			{
				return;
			}
			else
			{
				this.GameUI.visible = visible;
			}
		}

		public void ChangeText(string context, bool animated = true)
		{
			if (this.GameText != null)
			{
				this.GameText.SetContext(context, animated, 0.01f);
			}
		}

		public void RestartTextAnimation()
		{
			this.GameText.RestartAnimation();
		}

		/// <summary>
		/// Speaker name 변경.
		/// </summary>
		/// <param name="speaker">Speaker.</param>
		public void ChangeSpeakerText(string speaker)
		{
			if (GameText)
			{
				GameText.SetSpeakerName(speaker);
			}
		}

		/// <summary>
		/// Open the question UI. 질문 UI 열기 
		/// </summary>
		/// <param name="choiceStart">Choice start.</param>
		public void OpenQuestion(ChoiceStartCommand choiceStart)
		{
			var param = new Dictionary<string, object>();
			// The question modal reads the command under the key "ChoiceStartCommand".
			param["ChoiceStartCommand"] = choiceStart;
			ShowModal<QuestionUI>(ENGINE_V1_COMPONENT.QUESTION_UI, param: param, hideOtherModals: true);
		}

		private IEnumerator waitForFixedUpdate(Action action)
		{
			// Delays the action until after the next physics step.
			yield return new WaitForFixedUpdate();
			action();
		}

		public void LoadComponents()
		{
			var wrap = this.UIWrap;
			// Each component is loaded only if its reference is missing, so repeated calls keep
			// existing instances.
			if (!GameText)
			{
				GameText = GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.GAME_TEXT_UI, wrap) as GameTextUI;
				// Marking a fresh text box as visible lets the UpdateTextBoxVisible call at the
				// end hide it when the flags say so. The flag defaults hide it, since
				// m_textBoxHidden starts true.
				m_textBoxVisible = true;
			}

			if (!GameUI)
			{
				PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.GAME_UI, wrap, (GameObject instance) => {
					var i18n = instance.gameObject.GetComponentCreateIfMissing<I18nComponent>();
					var script = instance.GetComponentCreateIfMissing<GameUI>();
					// GameUI is assigned only inside the prefab callback, not on this line of
					// execution.
					this.GameUI = script;
					this.GameUI.Init();
					this.GameUI.GenericBtnsMap(null);
					this.GameUI.GenericTogBtnsMap(null);

					//Btns와 TogBtns에 registerComponent를 하는 과정에서 중복등록과 같은 에러가 발생하는 것을 방지하기 위해, GameUI의 initialiseComponent(기본적으로 버튼과 토글 버튼을 작성함)를 ExecuteAfterAwake로 실행(그 하나의 프레임 이후에 실행)시키도록 코드를 수정함
					StartCoroutine(waitForFixedUpdate(this.GameUI.ExecuteAfterOneFrame));
				});
			}

			if (!InGameDebugUI)
			{
				InGameDebugUI = GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.IN_GAME_DEBUG_UI, wrap) as InGameDebugUI;
			}

			if (!this.Loading)
			{
				this.Loading = GNUIManager.LoadUIBase<LoadingUI>(GAME_COMPONENT.LOADING_UI, wrap) as LoadingUI;
			}

			if (!this.FadeScreen)
			{
				FadeScreen = GNUIManager.LoadUIBase(GAME_COMPONENT.FADE_SCREEN_UI, wrap) as FadeScreenUI;
			}

			this.UpdateTextBoxVisible();
		}

		/// <summary>
		/// Loads only the text box and the fade screen.
		/// </summary>
		public void LoadComponentsEditor()
		{
			var wrap = this.UIWrap;
			if (!GameText)
			{
				GameText = GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.GAME_TEXT_UI, wrap) as GameTextUI;
				m_textBoxVisible = true;
			}

			if (!this.FadeScreen)
			{
				FadeScreen = GNUIManager.LoadUIBase(GAME_COMPONENT.FADE_SCREEN_UI, wrap) as FadeScreenUI;
			}

			this.UpdateTextBoxVisible();
		}

		/// <summary>
		/// Next this instance.  다음
		/// </summary>
		public void Next()
		{
			GameManager.Instance.Next();         // 다음 명령을 실행
			GameManager.Instance.AutoStop();     // 오토모드면 멈추도록 처리     

            //UI를 ON/OFF하는 코드
            if (GameUI != null)
            {
                GameUI.Next();
            }
        }

        public void ShowUI()
        {
            //UI를 ON/OFF하는 코드
            if(GameUI != null)
            {
                GameUI.Tap();
            }
        }
		public void SwitchUIState(GNUIBase.OVERLAY_TYPE type)
		{
			// Both effects must be present on the UI camera; if either is missing, the call does
			// nothing.
			var screenOverlay = this.UICamera.GetComponent<ScreenOverlay>();
			var blur = this.UICamera.GetComponent<Blur>();
			if (blur == null || screenOverlay == null)
			{
				return;
			}
			switch (type)
			{
				case GNUIBase.OVERLAY_TYPE.NONE:
					blur.enabled = false;
					screenOverlay.enabled = false;
					break;

				// GRAY is the multiply overlay alone, BLUR is the blur alone and GRAY_BLUR is
				// both. NONE and any other value turn both off.
				case GNUIBase.OVERLAY_TYPE.GRAY:
					blur.enabled = false;
					screenOverlay.enabled = true;
                    screenOverlay.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
					break;

				case GNUIBase.OVERLAY_TYPE.BLUR:
					blur.enabled = true;
					screenOverlay.enabled = false;
					break;

				case GNUIBase.OVERLAY_TYPE.GRAY_BLUR:
					blur.enabled = true;
					screenOverlay.enabled = true;
                    screenOverlay.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
					break;

				default:
					blur.enabled = false;
					screenOverlay.enabled = false;
					break;
			}
		}

		/// <summary>
		/// Show modal. 모달 보여주기
		/// </summary>
		/// <returns>The modal.</returns>
		/// <param name="name">Name.</param>
		/// <param name="param">Parameter.</param>
		public static GNUIBase ShowModal(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
		{
			// The prefab must carry a GNUIModal; otherwise script is null and the next line
			// throws.
			var script = GNUIManager.LoadUIBase(name, GameUIManager.Instance.ModalWrap, null, false) as GNUIModal;
			script.HideOtherModals = hideOtherModals;
			return ShowModal(script, param, callback);
		}

		/// <summary>
		/// Shows the modal. 모달 보여주기
		/// </summary>
		/// <returns>The modal.</returns>
		/// <param name="name">Name.</param>
		/// <param name="param">Parameter.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
		{
			var script = GNUIManager.LoadUIBase<T>(name, GameUIManager.Instance.ModalWrap, null, false) as GNUIModal;
			script.HideOtherModals = hideOtherModals;
			return ShowModal(script, param, callback);
		}

		/// <summary>
		/// Shows the modal.
		/// </summary>
		/// <returns>The modal.</returns>
		/// <param name="obj">Object.</param>
		public static GNUIBase ShowModal(GameObject obj, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
		{
			var script = GNUIManager.LoadUIBase(obj, GameUIManager.Instance.ModalWrap, null, false) as GNUIModal;
			script.HideOtherModals = hideOtherModals;
			return ShowModal(script, param, callback);
		}

		/// <summary>
		/// Shows the modal. 모달 보여주기
		/// </summary>
		/// <returns>The modal.</returns>
		/// <param name="modal">Modal.</param>
		public static GNUIBase ShowModal(GNUIModal modal, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null)
		{
			// The new modal's order is one above the highest existing order, or 1 when none is
			// open. For example, with orders {1, 3} open, the new modal gets 4, so the Add below
			// never meets a duplicate key.
			int lastOrder = 0;
			foreach (var m in GameUIManager.Instance.m_modals)
			{
				lastOrder = Math.Max(lastOrder, m.Value.Order);
			}

			modal.Order = GameUIManager.Instance.m_modals.Count > 0 ? lastOrder + 1 : 1;

			foreach (var m in GameUIManager.Instance.m_modals)
			{
				// Other modals are deactivated, not removed, so HideModal can bring them back.
				// When the override is FALSE, they stay visible.
				if (modal.HideOtherModals && GlobalSceneManager.overrideBackHidingModals != GlobalSceneManager.HidingModalsOverride.FALSE)
				{
					m.Value.gameObject.SetActive(false);
				}
			}

			GameUIManager.Instance.m_modals.Add(modal.Order, modal);

			GNUIManager.InitialiseUI(modal, param, callback);

			GameUIManager.Instance.SwitchUIState(modal.OverlayType);

			// Stops taps from reaching the main canvas while any modal is open.
			GameUIManager.Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = false;

			return modal;
		}

		/// <summary>
		/// Hides the modal. 모달 닫기.
		/// </summary>
		/// <param name="order">Order.</param>
		public static void HideModal(int order)
		{
			// 모달 종료 처리.
			GameUIManager.Instance.m_modals.Remove(order);

			// The remaining modal with the highest order is reactivated and resumed, and its
			// overlay is applied. For example, closing 4 out of {1, 2, 4} brings back 2, while 1
			// stays inactive.
			if (GameUIManager.Instance.m_modals.Count > 0)
			{
				var lastOrder = 0;
				foreach (var m in GameUIManager.Instance.m_modals)
				{
					lastOrder = Math.Max(lastOrder, m.Value.Order);
				}

				foreach (var m in GameUIManager.Instance.m_modals)
				{
					var modal = m.Value as GNUIModal;
					if (modal.Order == lastOrder)
					{
						modal.gameObject.SetActive(true);
						m.Value.Resume();
					}
				}
				GameUIManager.Instance.SwitchUIState(GameUIManager.Instance.m_modals[lastOrder].OverlayType);
			}
			else
			{
				// With no modal left, input to the main canvas and the plain camera view are
				// restored.
				GameUIManager.Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = true;
				GameUIManager.Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
			}
		}

		/// <summary>
		/// Closes all modals. 모든 모달 닫기.
		/// </summary>
		public static void CloseAllModals()
		{
			// When the override is FALSE, closing is refused and every modal stays open.
			if (GlobalSceneManager.overrideBackHidingModals == GlobalSceneManager.HidingModalsOverride.FALSE)
			{
				return;
			}

			GameUIManager.Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);

			// Loops over a copy of the keys, so the dictionary can change during the loop without
			// breaking enumeration.
			var keyList = new List<int>(GameUIManager.Instance.m_modals.Keys);
			foreach (var key in keyList)
			{
				var m = GameUIManager.Instance.m_modals[key];
				// Only active modals get HideImmediately; modals hidden by stacking are removed
				// with the ModalWrap children below.
				if (m.gameObject.activeSelf)
				{
					m.HideImmediately();
				}
			}

			GameUIManager.Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = true;

			GameUIManager.Instance.ModalWrap.DestroyChildren();

			GameUIManager.Instance.m_modals.Clear();
		}

		/// <summary>
		/// Shows the confirm modal. 컨펌창 보여주기.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="cbOk">Cb ok.</param>
		public void ShowConfirmModal(string message, Action cbOk = null, bool hideOtherModals = true)
		{
			var param = new Dictionary<string, object>();
			param.Add("cbOk", cbOk);
			param.Add("message", message);
			ShowModal(ModalName.MODAL_CONFIRM, param, hideOtherModals: hideOtherModals);
		}


        public void ShowShop(IDictionary<string, object> param)
        {
            ShowModal<ModalShop>(ModalName.MODAL_SHOP, param, hideOtherModals:true);
        }

	

		/// <summary>
		/// Shows the loading. 로딩창 보여주기
		/// </summary>
		/// <returns>The loading.</returns>
		public GNUIBase ShowLoading(bool hideOtherModals = true)
		{
			var param = new Dictionary<string, object>();
			return ShowModal(ModalName.MODAL_LOADING, param: param, hideOtherModals: hideOtherModals);
		}

		/// <summary>
		/// Shared across calls, so only one nickname prompt runs at a time.
		/// </summary>
		private static bool waitForName = false;

		public static IEnumerator OpenInputNickName(bool allowHide = false)
		{
			// A second caller yields one frame and ends without waiting for the prompt that is
			// already open.
			if (waitForName)
			{
				yield return null;
				yield break;
			}

			waitForName = true;
			var param = new Dictionary<string, object>();
			param.Add("allowHide", allowHide);
			param.Add("title", MasterDataManager.Instance.I18N("SETTING_NAME"));
			param.Add("message", MasterDataManager.Instance.I18N("INPUT_NAME"));
			param.Add("placeholder", MasterDataManager.Instance.I18N("NAME"));
			Action<string> cbOK = (value) =>
			{
				UserDataManager.Instance.SetCharacterName(value);
			};
			param.Add("cbOk", cbOK);
			string defaultName = GameManager.Instance.InGameName;
			// The default name falls back from the in-game name, to the local user's default name,
			// to the localised default name.
			if (string.IsNullOrEmpty(defaultName))
			{
				// GetUserName
				defaultName = UserDataManager.Instance.UserLocal.DefaultName;
				if (string.IsNullOrEmpty(defaultName))
				{
					defaultName = MasterDataManager.Instance.I18N("DEFAULT_FEMALE_NAME");
				}
			}
			param.Add("defaultValue", defaultName);
			Func<string, bool> validate = (name) =>
			{

				return StringUtil.NickNameValidae(name);
			};
			param.Add("validateFunc", validate);
			ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, callback: data =>
			{
				// The modal callback clears the flag and ends the wait loop below.
				waitForName = false;
			});

			while (waitForName)
			{
				yield return null;
			}
		}

		public static IEnumerator OpenInputJumpCommand()
		{
			bool waitForID = true;
			var param = new Dictionary<string, object>();
			param.Add("message", "Please input command id");
			param.Add("placeholder", "COMMAND ID");
			Action<string> cbOK = (value) =>
			{
				int commandId;
				if (int.TryParse(value, out commandId))
				{
					// Resumes play at the entered command id.
					GameManager.Instance.ResumeGame(commandId);
				}
			};
			param.Add("cbOk", cbOK);
			param.Add("defaultValue", "1");
			Func<string, bool> validate = (value) =>
			{
				int commandId;
				if (GameManager.Instance.ActiveThread != null
					&& int.TryParse(value, out commandId)
					&& commandId > -1
					&& commandId < GameManager.Instance.ActiveThread.Commands.Count)
				{
					return true;
				}
				else
				{
					return false;
				}
			};
			param.Add("validateFunc", validate);
			ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, callback: data =>
			{
				waitForID = false;
			});

			while (waitForID)
			{
				yield return null;
			}
		}

		public void OpenPopupConfirm(string title, string message, Action okCB = null)
		{
			var param = new Dictionary<string, object>();
			param.Add("message", message);
			param.Add("cbOk", okCB);
			param.Add("title", title);
			// An empty or null title uses the plain confirm prefab; otherwise the titled variant
			// is used. The title is passed in both cases.
			if (title.IsNullOrEmpty())
			{
				ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM, param);
			}
			else
			{
				ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM_WITH_TITLE, param);	
			}
		}

		public void OpenPopupMessage(string message, Action okCB = null, Action cancelCB = null)
		{
			var param = new Dictionary<string, object>();
			param.Add("message", message);
			param.Add("cbOk", okCB);
			param.Add("cbCancel", cancelCB);
			ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE, param);
		}

		public void OpenCharacterCustomization(string name)
		{
			var param = new Dictionary<string, object>();
			param.Add("name", name);
			// Opened as a generic modal, with an empty callback, and without setting the
			// CharacterCustomizationUI property.
			ShowModal(ENGINE_V1_COMPONENT.CHARACTER_CUSTOMIZATION_UI, param: param, callback: (response) =>
			{
			});
		}
    }
}
