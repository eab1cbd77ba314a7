using Spine.Unity;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Video;
using System;
using Firebase.Messaging;

namespace QuavoTo
{
	public class IndividualScreen : DynamicUIBase
	{
		public enum TextSize
		{
			Normal,
			Big
		}
		
		public enum ShopType
		{
			Ruby,
			Ticket
		}

		private const string MAIN_MENU_SCREEN = "MainMenu";
		private const string TITLE_SCREEN = "Title";
		private static bool introPlayed = false;
		private Camera UICamera;
		public List<Vector2> ScreenResolutions = new List<Vector2>
		{
			new Vector2(1024, 576),
			new Vector2(1152, 648),
			new Vector2(1280, 720),
			new Vector2(1366, 768),
			new Vector2(1600, 900),
			new Vector2(1920, 1080),
			new Vector2(2560, 1440),
			new Vector2(3840,2160)
		};

		// Inputs
		public InputField NickNameInput;
		public InputField FirstNameInput;
		public InputField LastNameInput;

		// Videos
		private VideoPlayer videoPlayer;
		private VideoPlayer.EventHandler onIntroMovEnds;
		private Dropdown LangsDropDown;
		private Dropdown ResolutionsDropDown;

		// Var Access
		public StandaloneConfigAsset config
		{
			get { return GameManager.Instance.individualConfig; }
		}

		public void Awake()
        {
			var maxSize = new Vector2(Screen.currentResolution.width,Screen.currentResolution.height);

			ScreenResolutions.ToList().ForEachWithIndex((R,idx) => {
				if (R.x > maxSize.x || R.y > maxSize.y)
					ScreenResolutions.Remove(R);
			});

			var first = ScreenResolutions.FirstOrDefault();
			if (Screen.width > maxSize.x || Screen.height > maxSize.y)
				Screen.SetResolution(Convert.ToInt32(first.x), Convert.ToInt32(first.y), false);

			Screen.sleepTimeout = -1;
		}

        public override void Init()
		{
			base.Init();
			Screen.orientation = config.isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
			UICamera = UIManager.Instance.UICamera;
			UICamera.backgroundColor = Color.black;
			LoadMenuPrefab();
			Action onplay = () => {
				introPlayed = true;
				ScreenChange(MAIN_MENU_SCREEN);
				PlayBGM();
			};

			var gameContextTxt = transform.Child("TextSizeSetting").Child<Text>("context");
			gameContextTxt.text = MasterDataManager.Instance.I18N("TEXT_SIZE_EXAMPLE");

			if (!introPlayed && !string.IsNullOrEmpty(config.introMovie))
			{
				PlayVideo(config.introMovie, onplay);
			}
			else {
				onplay();
			}


		}

		#region Sound Behavior
		public void PlayBGM()
		{
			if (string.IsNullOrEmpty(config.bgmMenu))
				return;
			var bgm = Resources.Load(config.bgmMenu) as AudioClip;
			AudioManager.Play(bgm, "MainMenuBGM", AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM, 0f);
		}

		private void ToggleBgm(bool isOn)
		{
			if (string.IsNullOrEmpty(config.bgmMenu))
				return;
			var value = AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM);
			AudioManager.SetVolume("MainMenuBGM", AudioGroup.GroupType.BGM, isOn ? 1 : 0);
		}
		#endregion

		private void InputHandler()
		{
			if (videoPlayer && videoPlayer.isPlaying && Input.anyKeyDown)
			{
				videoPlayer.Stop();
				onIntroMovEnds(videoPlayer);
			} else if (ActualScreen && ActualScreen.transform.name == TITLE_SCREEN && Input.anyKeyDown)
            {
				ScreenChange(MAIN_MENU_SCREEN);
            } else if (Input.GetKeyDown(KeyCode.H))
            {
				Debug.Log(string.Join(",", MasterDataManager.Instance.LanguageList.Select(d => d.LanguageId + " " + d.Title).ToArray()));
			}
		}

		#region UI Menu Control

		public void LoadMenuPrefab()
		{
			Prefab = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.INDIVIDUAL_MAIN_MENU, transform, null).transform;
			Remap();
			SetOrientation(config.isPortrait);
		}

		public override void ScreenChange(string ScreenName)
		{
			base.ScreenChange(ScreenName);
			if (ScreenName == MAIN_MENU_SCREEN)
				ShopHeader.Show(transform);
			else
				ShopHeader.Close();
		}
		#endregion

		#region Remap processes

		public override void Remap()
		{
			base.Remap();
			NickNameInput = TextInputs.Find(t=> t.transform.name == "InpNickName");
            
			LangsDropDown = GetComponentsInChildren<Dropdown>(true).Where(e=> e.transform.name == "CMBLangList").FirstOrDefault();
			if (LangsDropDown)
			{
				LangsDropDown.options = MasterDataManager.Instance.LanguageList.Select(language => new Dropdown.OptionData(language.Title)).ToList();
				LangsDropDown.value = MasterDataManager.Instance.LanguageList.FindIndex((lang) => lang.LanguageId == UserDataManager.Instance.UserStatus.LanguageId);
			}

			ResolutionsDropDown = GetComponentsInChildren<Dropdown>(true).Where(e => e.transform.name == "CMBScreenResolutions").FirstOrDefault();
			if (ResolutionsDropDown) {
				ResolutionsDropDown.options = ScreenResolutions.Select(SR => new Dropdown.OptionData(string.Concat(SR.x,  " x ", SR.y))).ToList();
				ResolutionsDropDown.value = ScreenResolutions.FindIndex(SR => SR.x == Screen.width);
			}

			var btnContinueGame = GetElement<Button>("BtnContinueGame");
      
			var TglBgm = GetElement<Toggle>("TglBgm");
			if (TglBgm)
			{
				TglBgm.onValueChanged.AddListener(a =>
				{
					ToggleBgm(TglBgm.isOn);
					TglBgm.GetBackground().enabled = !TglBgm.isOn;
					TglBgm.GetCheckMark().enabled = TglBgm.isOn;
				});
			}

			var gameContextTxt = transform.Child<Text>("context");
			gameContextTxt.fontSize = GameTextUI.useBigFont ? GameTextUI.bigFontSize : GameTextUI.smallFontSize;

		}

		#endregion
		#region Callbacks
		public void OnOpenShop(ShopType type)
		{
			IDictionary<string,object> customValues = new Dictionary<string, object>();
			customValues.Add("tab", type.ToString().ToLower());
			GlobalSceneManager.ShowShop(customValues);
		}

		void AddRuby()
        {
			OnOpenShop(ShopType.Ruby);
        }

		void AddTicket()
        {
			OnOpenShop(ShopType.Ticket);
        }

		void SetPlayerName(string newName) {
			if (string.IsNullOrEmpty(newName) && NickNameInput)
				UserDataManager.Instance.SetCharacterName(NickNameInput.text);
			else if (!string.IsNullOrEmpty(newName))
				UserDataManager.Instance.SetCharacterName(newName);
		}

		#region Screen Callbacks
		private void Back()
        {
			if (LastScreen && LastScreen != ActualScreen)
				ScreenChange(LastScreen.transform.name);
		}

		private void PlayVideo(string videoPath, Action OnFinish = null)
		{
			videoPlayer = UICamera.gameObject.AddComponent<VideoPlayer>();
			videoPlayer.clip = Resources.Load(videoPath, typeof(VideoClip)) as VideoClip;
			if (videoPlayer.clip == null)
			{
				OnFinish();
				return;
			}
			videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
			videoPlayer.aspectRatio = VideoAspectRatio.Stretch;
			videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
			AudioManager.setVideoAudioSource(videoPlayer);
			videoPlayer.playOnAwake = true;
			if (OnFinish != null)
			{
				onIntroMovEnds = delegate (VideoPlayer p) {
					Destroy(videoPlayer);
					OnFinish();
				};
				videoPlayer.loopPointReached += onIntroMovEnds;
			}

			UICamera.gameObject.SetActive(false);

			StartCoroutine(Delay(() => {
				videoPlayer.gameObject.SetActive(true);
			}, 1));
		}

		private void SetOrientation(bool isPortrait = true)
		{
			Debug.Log("SetOrientation:" + isPortrait);
			if (PortraitCont != null)
				PortraitCont.gameObject.SetActive(isPortrait);

			if (LandscapeCont != null)
				LandscapeCont.gameObject.SetActive(!isPortrait);
		}

		private void Play()
		{
			if (config != null){
				Action action = () =>
				{
					ScreenFade(MAIN_MENU_SCREEN, false, () => {
						DramaMasterData dramaMData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
						GameManager.Instance.RequestGameStart(dramaMData.DramaId, dramaMData.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
					});
				};

				action();
				return;
			}
			throw new System.Exception("Config file not found");
		}

		void ResetEpisode(int episodeId)
		{
			UIManager.ShowMessageModal(MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), () =>
			{
				DramaMasterData dramaMData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
				EpisodeMasterData episodeMData = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
				Debug.LogFormat("emd.EpisodeId:{0}", episodeMData);
				if (GameManager.Instance.ExistsSaveData(dramaMData.DramaId, episodeMData.EpisodeId, GameManager.DEFAULT_SAVE_SLOT))
				{
					UserSaveData userSaveDatum = GameManager.Instance.LoadSaveData(dramaMData.DramaId, episodeMData.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
					if (userSaveDatum != null)
					{
						GNUIBase loading = GlobalSceneManager.ShowLoading(true);
						ApiManager.Instance.RequestUserStoryReset(userSaveDatum,
							() => 
							{
								if (loading != null)
								{
									loading.Hide();
									Play();
								}
							},
							() =>
							{
								if (loading != null)
								{
									loading.Hide();
								}
							}
						);
					}
				}
				else
				{
					Play();
				}
			}, () =>
			{
				return;
			});
		}

		private void NewGame()
		{
			DramaMasterData dramaMData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
			ResetEpisode(dramaMData.EpisodeList.First().EpisodeId);
		}

		private void ContinueGame()
		{
			DramaMasterData dramaMData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
			GameManager.Instance.RequestGameStart(dramaMData.DramaId, dramaMData.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
		}

		void SetResolution()
        {
			var screenResolution = ScreenResolutions[ResolutionsDropDown.value];
			Screen.SetResolution(Convert.ToInt32(screenResolution.x), Convert.ToInt32(screenResolution.y), false);
        }

        // Buttons Fx
        void SaveSettings()
		{
			SetPlayerName(NickNameInput.text);
			SetResolution();

			Back();
		}

		void SavePlayerName()
		{
			SetPlayerName(NickNameInput.text);
		}

		void TextBig()
		{
			GameTextUI.useBigFont = true;
			var gameContextTxt = transform.Child<Text>("context");
			gameContextTxt.fontSize = GameTextUI.bigFontSize;
		}

		void TextNormal()
		{
			GameTextUI.useBigFont = false;
			var gameContextTxt = transform.Child<Text>("context");
			gameContextTxt.fontSize = GameTextUI.smallFontSize;
		}

		public void OpenUrl(string url)
		{
			Application.OpenURL(url);
		}

		public void UserSettings()
        {
			UIManager.OpenInputNickName(true);
		}

		private void Exit()
		{
			ScreenFade(ActualScreen.transform.name, false, () => {
				ActualScreen.gameObject.SetActive(false);
				#if UNITY_EDITOR
					UnityEditor.EditorApplication.isPlaying = false;
				#else
					Application.Quit();
                #endif
			});
		}
		#endregion

		#endregion
		void Update()
		{
			InputHandler();
		}
	}
}
