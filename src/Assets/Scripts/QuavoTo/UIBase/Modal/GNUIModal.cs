/*
 * A modal panel that opens and hides with no effect, a bounce scale or a CanvasGroup alpha fade,
 * driven by iTween. Hiding restores its scale, asks GameUIManager and UIManager (whichever exist)
 * to hide the modal at its Order, runs the base OnFinal and then destroys its GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	public class GNUIModal : GNUIBase
	{
		public enum EFFECT_TYPE
		{
			NONE,
			FADE,
			BOUNCE
		}

		[SerializeField]
		public bool HideOtherModals = true;

		[SerializeField]
		private EFFECT_TYPE effectType;

		/// <summary>
		/// Zero scale: bounce-in scales from zero up to the current scale, and bounce-out scales
		/// down to zero.
		/// </summary>
		private readonly Vector3 _vectorToScaleTo = Vector3.zero;

		private Vector3 _originalScale;

		public sealed override void Initialize(IDictionary<string, object> data = null, Action<IDictionary<string, object>> cb = null)
		{
			base.Initialize (data, cb);
			// Captured at Initialize and restored in OnFinal, because a bounce hide leaves the
			// scale at zero.
			_originalScale = new Vector3 (gameObject.transform.localScale.x, gameObject.transform.localScale.y, gameObject.transform.localScale.z);
		}

		public override void OnOpen ()
		{
		}

		public override void OnFinal ()
		{
			transform.localScale = _originalScale;
			if (GameUIManager.IsInstantiated ()) {
				GameUIManager.HideModal (Order);
			}
			if (UIManager.IsInstantiated ())
			{
				UIManager.HideModal (Order);
			}
			base.OnFinal ();
			// Destroyed only after the base OnFinal has run.
			Destroy (this.gameObject);
        }

		public sealed override void Open ()
		{
			gameObject.SetActive (true);

			if (effectType == EFFECT_TYPE.NONE) {
				OnOpen ();
			} else {
				// OnOpen runs only after the effect completes.
				EffectApply (true, () => {
					OnOpen ();
				});
			}
		}

		public sealed override void Hide()
		{
			if (effectType == EFFECT_TYPE.NONE) {
				OnFinal ();
			} else {
				EffectApply (false, () => {
					// With an effect the object is deactivated before OnFinal; with NONE it goes
					// straight to OnFinal.
					gameObject.SetActive(false);
					OnFinal();
				});
			}
		}

		public sealed override void Hide(Action cb = null)
		{
			// The callback is stored in the base field m_CB before hiding starts.
			m_CB = cb;
			Hide ();
		}

		private void EffectApply (bool isIn = true, Action oncomplete = null)
		{
			CanvasGroup canvas = gameObject.GetComponentCreateIfMissing<CanvasGroup> ();
			canvas.interactable = true;
			canvas.blocksRaycasts = true;
			canvas.ignoreParentGroups = false;

			Hashtable iTweenParams = iTween.Hash ();
			switch (effectType) {
			case EFFECT_TYPE.BOUNCE:
				canvas.alpha = 1;
				// Bounce lasts 0.23 s with easeOutBack; the open and hide tweens get separate
				// names.
				iTweenParams = iTween.Hash ("scale", _vectorToScaleTo, "easetype", "easeOutBack", "time", 0.23f);
				if (oncomplete != null) {
					iTweenParams.Add ("oncomplete", oncomplete);
				}
				if (isIn) {
					iTweenParams.Add ("name", "modalEffectOpen");
					iTween.ScaleFrom (gameObject, iTweenParams);
				} else {
					iTweenParams.Add ("name", "modalEffectHide");
					iTween.ScaleTo (gameObject, iTweenParams);
				}

				break;

			case EFFECT_TYPE.FADE:
				// Fade tweens alpha between 0 and 1 over 0.3 s.
				iTween.ValueTo (gameObject,
					isIn ? 0 : 1,
					isIn ? 1 : 0,
					(float alpha) => {
						canvas.alpha = alpha;
					}, 0.3f, oncomplete);
				break;
            default:
                // Open and Hide call EffectApply only when effectType is not NONE, so this branch
                // is not reached from them.
                canvas.alpha = isIn ? 1 : 0;
                transform.localScale = isIn ? Vector3.one : Vector3.zero;
                break;
			}

		}
	}
}
