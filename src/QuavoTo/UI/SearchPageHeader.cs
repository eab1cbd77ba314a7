/*
 * Search bar that debounces typing. Each text change restarts a short countdown. When the
 * countdown runs out with a change pending and no request in flight, the text is sent as a drama
 * search, and the search screen reloads its results on success. Empty text clears the pending flag
 * without sending anything.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;

namespace QuavoTo
{
    public class SearchPageHeader : GNUIHeader
    {

        [SerializeField]
        private Text InputText;
        private GameObject DramaHistoryContent;

        string PreviousText;
        float requestMargin;
        const float MARGIN = 0.1f; // request after few miliseconds
        bool Dirty;
        bool IsRequesting;

        public SearchPageHeader ()
        {
        }
        void Start()
        {
            requestMargin = MARGIN;
            PreviousText = InputText.text;
			Dirty = false;
        }
        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
        }
        /// <summary>
        /// The send check runs before change detection, so a change seen in this frame always waits
        /// out a full countdown.
        /// </summary>
        public void Update()
        {
            // While a request runs, Dirty stays true, so text changed during it is sent after the
            // request finishes.
            if (requestMargin < 0 && Dirty && !IsRequesting)
            {
                requestMargin = 0.0f;
                Dirty = false;
                if (!string.IsNullOrEmpty(InputText.text))
                {

                    IsRequesting = true;
                    ApiManager.Instance.RequestDramaSearch(InputText.text, () =>
                      {
                          IsRequesting = false;
                          // The search screen must be open under this path, and the cast expects a
                          // SearchScreen.
                          SearchScreen screen = (SearchScreen)UIManager.FindScreen("Prefabs/Screens/SearchScreen");
                          screen.ClearAndLoadResult();
                      }, () =>
                      {
                          IsRequesting = false;
                      });
                }
            }
            if (!string.Equals(PreviousText, InputText.text))
            {
                requestMargin = MARGIN;
                PreviousText = InputText.text;
                Dirty = true;
            }
            // The countdown stops once below zero; at 60 fps the 0.1 seconds runs out in about six
            // or seven frames.
            if (requestMargin >= 0)
            {
                requestMargin -= Time.deltaTime;
            }
        }
    }
}
