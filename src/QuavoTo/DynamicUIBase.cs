/*
 * Maps a prefab's screens, buttons, labels and input fields by child name, fades between screens,
 * and routes button clicks by the button's name. Remap must run first. It fills the lists, gives
 * each screen the CanvasGroup that ScreenFade needs, and connects every Button to onButtonClick. A
 * click opens a URL, changes screen, or invokes a method named after the button. InputEnabled
 * stays false while a screen change is fading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuavoTo;

namespace QuavoTo
{
    public class DynamicUIBase : GNUIWindow
    {
        /// <summary>
        /// Remap sorts children by these prefixes. All three are three characters long, which the
        /// switch in Remap relies on because it cuts every name to ButtonPrefix.Length.
        /// </summary>
        const string ButtonPrefix = "Btn";
        const string UrlPrefix = "Url:";
        const string LabelPrefix = "Lbl";
        const string InputPrefix = "Inp";
        /// <summary>
        /// Checked after ButtonPrefix is removed, so a button named BtnGoShop changes to the screen
        /// named Shop.
        /// </summary>
        const string TransitionSufix = "Go";

        /// <summary>
        /// Goes false at the start of ScreenChange and turns true only after the new screen has
        /// fully faded in.
        /// </summary>
        bool InputEnabled = false;

        public Transform Prefab = null;
        public Transform PortraitCont = null;
        public Transform LandscapeCont = null;
        public CanvasRenderer LastScreen = null;
        public CanvasRenderer ActualScreen = null;

        /// <summary>
        /// Every descendant of Prefab except Prefab itself; Remap replaces the whole list.
        /// </summary>
        internal List<Transform> Elements = new List<Transform>();
        /// <summary>
        /// Only direct children of the Portrait and Landscape containers.
        /// </summary>
        internal List<CanvasRenderer> Screens = new List<CanvasRenderer>();
        internal List<Button> Buttons = new List<Button>();
        internal List<InputField> TextInputs = new List<InputField>();
        internal List<Text> Labels = new List<Text>();

        /// <summary>
        /// Returns the first screen whose name matches exactly, or null. If both orientations hold
        /// a screen with that name, the one that comes first in Elements wins.
        /// </summary>
        CanvasRenderer GetScreen(string ScreenName)
        {
            return Screens.Find((s) => s.transform.name == ScreenName);
        }

		/// <summary>
		/// Activates the named screen, then tweens its CanvasGroup alpha from 0 to 1 when fading
		/// in, or from 1 to 0 when fading out, over 0.25 seconds before running onComplete. The
		/// name must match a mapped screen that Remap gave a CanvasGroup.
		/// </summary>
		internal void ScreenFade(string Name, bool FadeIn, Action onComplete = null)
		{
			var cr = GetScreen(Name);
			cr.gameObject.SetActive(true);
			var cg = cr.GetComponent<CanvasGroup>();
			cg.alpha = FadeIn ? 0 : 1;
			iTween.ValueTo(gameObject, cg.alpha, FadeIn ? 1 : 0, (v) => { cg.alpha = v; }, 0.25f, onComplete);
		}

		/// <summary>
		/// Fades out and hides the current screen, records it as LastScreen, then fades in the
		/// target. ActualScreen points at the target only once its fade has finished. An unknown
		/// name returns before any fade, with InputEnabled already false.
		/// </summary>
		public virtual void ScreenChange(string ScreenName)
		{
			Debug.Log("ScreenChange:" + ScreenName);

			InputEnabled = false;
			var screen = GetScreen(ScreenName);
			if (screen == null) return;

			Action onFadeOut = () =>
			{
				LastScreen = ActualScreen;
				ScreenFade(ScreenName, true, () => {
					ActualScreen = screen;
					InputEnabled = true;
				});
			};

			// With no current screen, as on the first call, the target fades in straight away.
			if (ActualScreen)
			{
				ScreenFade(ActualScreen.transform.name, false, () =>
				{
					ActualScreen.gameObject.SetActive(false);
                    onFadeOut();
				});
			}
			else onFadeOut();
		}

        /// <summary>
        /// Strips ButtonPrefix, then tests the rest in order. A Url: prefix opens the remainder as
        /// a URL, Go changes to the remainder as a screen name, and anything else is taken as a
        /// method name on this component.
        /// </summary>
        private void onButtonClick(Button btn)
        {
            iTween.PunchScale(btn.gameObject, new Vector3(0.2f, 0.1f, 0), 0.4f);

            string key = btn.transform.name.Substring(ButtonPrefix.Length);
            if (key.Left(UrlPrefix.Length) == UrlPrefix)
            {
                Application.OpenURL(key.Substring(UrlPrefix.Length));
            }
            else if (key.Left(TransitionSufix.Length) == TransitionSufix)
            {
                ScreenChange(key.Substring(TransitionSufix.Length));
            }
            else
            {
                // The method must exist on this object under exactly this name.
                Invoke(key, 0);
            }
        }


		public void ClearMapping()
		{
			Screens.Clear();
			Buttons.Clear();
			TextInputs.Clear();
			Labels.Clear();
		}

		public virtual void Remap()
        {
            ClearMapping();

			PortraitCont = Prefab.Find("Portrait");
			LandscapeCont = Prefab.Find("Landscape");

            // includeInactive is true, so hidden screens and controls are mapped too.
            Elements = Prefab.GetComponentsInChildren<Transform>(true).Where((e) => e != Prefab).ToList();
			Elements.ForEach((e) => 
            {
				// Deeper descendants are sorted by name prefix, and names that match no prefix are
				// ignored.
				if (e.transform.parent == PortraitCont || e.transform.parent == LandscapeCont)
				{
					Screens.Add(e.GetComponent<CanvasRenderer>());
				}
				else
				{
                    switch (e.transform.name.Left(ButtonPrefix.Length))
					{
                        case ButtonPrefix:
							Buttons.Add(e.GetComponent<Button>());
							break;

						case LabelPrefix:
							Labels.Add(e.GetComponent<Text>());
							break;

						case InputPrefix:
							TextInputs.Add(e.GetComponent<InputField>());
							break;
					}
				}
			});

			Screens.ForEach((s) =>  //add canvasgroup to screens to fade in/out
			{
				s.gameObject.AddComponent<CanvasGroup>();
			});


			Buttons.ForEach((b) => 
            {
				// Each listener captures its own button, so onButtonClick dispatches on that
				// button's name.
				b.onClick.AddListener(() => {
                    onButtonClick(b);
				});
			});
		}

		/// <summary>
		/// Waits the given number of seconds, then calls onFinish; it runs only when started with
		/// StartCoroutine.
		/// </summary>
		internal IEnumerator Delay( Action onFinish, float seconds )
		{
			yield return new WaitForSeconds(seconds);
			onFinish();
		}
    }
}
