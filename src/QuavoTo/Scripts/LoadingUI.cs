/*
 * Drives a slider that shows download progress, reset to zero each time the panel opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    // The in-game loading bar shown while a chapter's assets download (GameManager.DownloadAssetManifests).
    public class LoadingUI : GNUIBase
    {
        [SerializeField]
        private Slider m_Progress;

        public override void Open()
        {
            // Reset first so a reopened bar never shows the last download's value.
            Progress(0);
            base.Open();
        }

        /// <summary>
        /// Only deactivates the object; base.Hide is not called.
        /// </summary>
        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Progress(float progress)
        {
            if (m_Progress)
            {
                // Values outside 0–1 are clamped, so 1.4 shows as full.
                m_Progress.value = Mathf.Clamp(progress, 0, 1);
            }
        }
    }
}
