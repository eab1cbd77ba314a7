/*
 * Builds an in-game settings panel from a prefab. Show picks a parent canvas depending on whether
 * a game is running, loads the prefab and attaches this component, and Init wires every child
 * slider and button. Slider moves go straight to AudioManager, the dialog box alpha or the
 * auto-mode speed, and are mirrored into UserDataManager's UserLocal record. That record is
 * written out by SaveUserLocalData only when Close or Home runs. Buttons are dispatched by their
 * names to methods of this class.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class InGameSettingsModal : GNUIModal
    {
        const string SLD_MAIN_VOLUME = "MainVolume";
        const string SLD_BGM_VOLUME = "BGMVolume";
        const string SLD_SFX_VOLUME = "SFXVolume";
        const string SLD_VOICE_VOLUME = "VoiceVolume";
        const string SLD_BCKG_ALPHA = "TextBackgroundAlpha";
        const string SLD_AUTO_MODE_SPEED = "AutoModeSpeed";

        /// <summary>
        /// Optional button found by the child name "block"; clicking it saves the settings and
        /// closes the modal.
        /// </summary>
        private Button BtnBlock;
        private const string BTN_BLOCK = "block";

        public override void Init()
        {
            base.Init();
            LoadUI();
        }

        private void LoadUI()
        {
            // Listeners are attached before the sliders get their starting values below. Each
            // assignment that changes a slider's value therefore fires onSliderChange, which
            // writes the same setting back through AudioManager and UserLocal.
            Slider[] sliders = gameObject.GetComponentsInChildren<Slider>();
            sliders.ForEach(slider =>
            {
                var _slider = slider;
                slider.onValueChanged.AddListener((a) => { onSliderChange(_slider); });
            });

            Button[] arrButtons = gameObject.GetComponentsInChildren<Button>();
            arrButtons.ForEach(button =>
            {
                var _button = button;
                button.onClick.AddListener(() => { onBtnClick(_button); });
            });

            // init value for slider
            Slider SLD_MAIN_VOLUME = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_MAIN_VOLUME);
            if (SLD_MAIN_VOLUME != null) SLD_MAIN_VOLUME.value = AudioManager.GetVolume(AudioGroup.GroupType.Master);

            Slider SLD_BGM_VOLUME = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_BGM_VOLUME);
            if (SLD_BGM_VOLUME != null) SLD_BGM_VOLUME.value = AudioManager.GetVolume(AudioGroup.GroupType.BGM);

            Slider SLD_VOICE_VOLUME = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_VOICE_VOLUME);
            // The voice slider shows the stored voice volume divided by 2.5, and onSliderChange
            // multiplies by 2.5 again. A stored 2.0 shows as 0.8, and moving the slider to 0.4
            // stores 1.0.
            if (SLD_VOICE_VOLUME != null) SLD_VOICE_VOLUME.value = AudioManager.GetVolume(AudioGroup.GroupType.VOICE) / 2.5f;

            Slider SLD_SFX_VOLUME = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_SFX_VOLUME);
            if (SLD_SFX_VOLUME != null) SLD_SFX_VOLUME.value = AudioManager.GetVolume(AudioGroup.GroupType.SFX);

            Slider SLD_BCKG_ALPHA_OBJ = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_BCKG_ALPHA);
            if (SLD_BCKG_ALPHA_OBJ != null) SLD_BCKG_ALPHA_OBJ.value = GameUIManager.Instance.GameText.dialogBoxAlpha;

            Slider SLD_AUTO_MODE_SPEED_OBJ = sliders.ToList().Find(slider => slider.name == InGameSettingsModal.SLD_AUTO_MODE_SPEED);
            if (SLD_AUTO_MODE_SPEED_OBJ != null) SLD_AUTO_MODE_SPEED_OBJ.value = GameManager.Instance.GetAutoModeSpeed();

            // The "block" child has no "Btn" prefix, so onBtnClick does not dispatch it and this
            // separate listener is what closes the modal.
            BtnBlock = transform.Child<Button>(InGameSettingsModal.BTN_BLOCK);
            if (BtnBlock) BtnBlock.onClick.AddListener(Close);
        }

        private void onBtnClick(Button btn)
        {
            iTween.PunchScale(btn.gameObject, new Vector3(0.8f, 0.5f, 0.0f), 0.4f);
            // A button named like "BtnHome" or "BtnClose" is mapped to the private method named
            // after the prefix and called by name through Unity's Invoke, so renaming either the
            // button or the method breaks the link without any error at build time.
            if (btn.name.Left(3) == "Btn") Invoke(btn.name.Substring(3), 0.0f);
        }

        /// <summary>
        /// Matches the slider by its GameObject name, and a slider named none of the six constants
        /// is ignored. Values set here stay in memory until Close or Home saves them.
        /// </summary>
        private void onSliderChange(Slider slider)
        {
            if (slider.name == InGameSettingsModal.SLD_MAIN_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.Master, slider.value);
                UserDataManager.Instance.UserLocal.MainVolume = slider.value;
            }
            else if (slider.name == InGameSettingsModal.SLD_BGM_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.BGM, slider.value);
                UserDataManager.Instance.UserLocal.BGMVolume = slider.value;
            }
            else if (slider.name == InGameSettingsModal.SLD_VOICE_VOLUME)
            {
                float volume = slider.value * 2.5f;
                AudioManager.SetVolume(AudioGroup.GroupType.VOICE, volume);
                UserDataManager.Instance.UserLocal.VoiceVolume = volume;
            }
            else if (slider.name == InGameSettingsModal.SLD_SFX_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.SFX, slider.value);
                UserDataManager.Instance.UserLocal.SFXVolume = slider.value;
            }
            else if (slider.name == InGameSettingsModal.SLD_AUTO_MODE_SPEED)
            {
                AutoModeSpeed(slider.value);
            }
            else if (slider.name == InGameSettingsModal.SLD_BCKG_ALPHA)
            {
                GameUIManager.Instance.GameText.dialogBoxAlpha = slider.value;
                UserDataManager.Instance.UserLocal.DialogBoxAlpha = slider.value;
            }
        }

        /// <summary>
        /// Saves before hiding so the slider changes made in the panel persist.
        /// </summary>
        private void Close()
        {
            UserDataManager.Instance.SaveUserLocalData();
            Hide();
        }

        /// <summary>
        /// Reached through a button named "BtnHome"; it saves the settings first, then ends the
        /// running game.
        /// </summary>
        private void Home()
        {
            UserDataManager.Instance.SaveUserLocalData();
            GameManager.Instance.EndGame();
        }

        private void AutoModeSpeed(float percent)
        {
            GameManager.Instance.SetAutoSpeed(percent);
        }

        /// <summary>
        /// Loading is asynchronous, so the component is added and the modal shown only in the
        /// callback. The callback repeats the IsInGame test used for the parent choice: the in-game
        /// modal wrapper goes with GameUIManager, and the general canvas goes with UIManager.
        /// </summary>
        public static void Show()
        {
            Transform canvasObjParent = GameManager.Instance.IsInGame ? GameUIManager.Instance.ModalWrap : UIManager.Instance.m_CanvasObj;

            PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.GAME_SETTING_UI, canvasObjParent, (GameObject instance) =>
            {
                InGameSettingsModal modal = instance.AddComponent<InGameSettingsModal>();
                if (GameManager.Instance.IsInGame)
                {
                    GameUIManager.ShowModal(modal);
                }
                else
                {
                    UIManager.ShowModal(modal);
                }
            });
        }
    }
}
