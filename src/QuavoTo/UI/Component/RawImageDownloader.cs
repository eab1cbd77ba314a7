using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /**
     * Shows an image downloaded through DownloadManager (thumbnails) on the RawImage (or Image) of its GameObject
     **/
    public class RawImageDownloader : MonoBehaviour
    {
        private const int RETRY = 3;

        // the latest request: an older download finishing late does not replace a newer image
        private int m_Request;

        /// <summary>
        /// Downloads url (or takes it from the cache) and shows it; onLoaded runs once it is shown
        /// </summary>
        public void LoadImage(string url, Action onLoaded = null)
        {
            int request = ++m_Request;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            bool loaded = false;
            var param = new Dictionary<string, object>();
            param.Add("retry", RETRY);
            SingletonMonoBehaviour<DownloadManager>.Instance.DownloadTexture(url, param, texture =>
            {
                // DownloadManager may answer twice (cache, then download)
                if (loaded || this == null || request != m_Request || texture == null)
                {
                    return;
                }
                loaded = true;
                SetTexture(texture);
                if (onLoaded != null)
                {
                    onLoaded();
                }
            }, null, () =>
            {
                Debug.LogWarningFormat("Image download failed: {0}", url);
            });
        }

        protected virtual void SetTexture(Texture2D texture)
        {
            var rawImage = GetComponent<RawImage>();
            if (rawImage != null)
            {
                rawImage.texture = texture;
                return;
            }
            var image = GetComponent<Image>();
            if (image != null)
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
