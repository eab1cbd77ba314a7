/*
 * Drives the in-game button bar. It starts hidden, and while the drama is accelerated it hides
 * every button except one with the same object name as the fast-forward toggle. When acceleration
 * stops, all buttons return and the toggle is turned off. The button handlers start or stop auto
 * and fast-forward play through the game manager, open the settings, story and in-game menus, and
 * fire "tap" or "next" animator triggers.
 */
using UnityEngine;

namespace QuavoTo
{
    public class GameUI : GNUIGameComponent
    {
        Animator _ani;
        Animator ani
        {
            get
            {
                return gameObject.GetComponentCache<Animator>(ref _ani);
            }
        }
        public override void Init()
        {
            // Setting visible also deactivates the GameObject, so the bar starts inactive.
            visible = false;
            base.Init();
            SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerateStops.AddListener(
                () =>
                {
                    ToggleByAutoMode(false);
                }
            );
            SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.AddListener(
                () =>
                {
                    ToggleByAutoMode(true);
                }
            );
        }

        const string TOG_FAST_FWD = "TogOnAutoMode";

        public void ToggleByAutoMode(bool skippingNow)
        {
            var toggle = GetElement<UnityEngine.UI.Toggle>(TOG_FAST_FWD);
            if (skippingNow)
            {
                // If no toggle is found, the buttons are left as they are.
                if (toggle)
                {
                    GetElements<UnityEngine.UI.Button>().ForEach(
                        (B) =>
                        {
                            // Inside this branch the toggle is not null, so a button stays active
                            // only when its name equals the toggle's name.
                            B.gameObject.SetActive(!(toggle && B.name != toggle.name));
                        }
                    );
                }
            }
            else
            {
                if (toggle)
                    toggle.isOn = false;
                GetElements<UnityEngine.UI.Button>().ForEach(
                    (B) =>
                    {
                        B.gameObject.SetActive(true);
                    }
                );
            }
        }

        bool _visible;
        public bool visible
        {
            get
            {
                return _visible;
            }

            set
            {
                _visible = value;
                // The flag and the object's active state always change together.
                gameObject.SetActive(value);
            }
        }

        public void Tap()
        {
            if (ani == null)
                return;
            // Each trigger method resets the other trigger, so a pending one from an earlier call
            // does not also fire.
            ani.SetTrigger("tap");
            ani.ResetTrigger("next");
        }

        public void Next()
        {
            if (ani == null)
                return;
            ani.ResetTrigger("tap");
            ani.SetTrigger("next");
        }

        public void OnMenu()
        {
            GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
            Tap();
        }

        public void OnHome()
        {
            SingletonMonoBehaviour<GameManager>.Instance.EndGame();
        }

        public void OnStory()
        {
            ModalGameStory.Show();
        }

        public void OnFastFoward(bool active)
        {
            if (active)
            {
                // Fast-forward uses Auto, while auto mode below uses AutoNormal; both are turned
                // off with AutoStop.
                SingletonMonoBehaviour<GameManager>.Instance.Auto();
            }
            else
            {
                SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
            }
        }

        public void OnAutoMode(bool active)
        {
            if (active)
            {
                SingletonMonoBehaviour<GameManager>.Instance.AutoNormal();
            }
            else 
            {
                SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
            }
        }

        public void OnInGameMenu()
        {
            InGameSettingsModal.Show();
        }
    }
}
