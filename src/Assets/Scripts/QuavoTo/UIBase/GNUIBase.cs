using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavoTo.Extension;

namespace QuavoTo
{
    /**
     * MonoBehaviour base class for every UI (screen, window, header, footer, modal, item, in-game component)
     *
     * GNUIManager.InitialiseUI runs: Initialize(param, cb) -> Open() -> Init() -> (one frame later) ExecuteAfterOneFrame()
     * Closing: Hide() deactivates the UI and runs OnFinal(), which calls the callbacks (the one given to Hide(Action), then the one given to Initialize).
     * GNUIModal overrides Open/Hide/OnFinal: it plays its effect and is destroyed.
     **/
    public class GNUIBase : MonoBehaviour
    {
        public enum OVERLAY_TYPE
        {
            NONE,
            GRAY,
            BLUR,
            GRAY_BLUR
        }

        [SerializeField]
        private OVERLAY_TYPE overlayType = OVERLAY_TYPE.NONE;

        public OVERLAY_TYPE OverlayType
        {
            get { return overlayType; }
        }

        // Order of a modal in its manager (the key of the modal registry)
        public int Order { get; set; }

        private ReadOnlyDictionary<string, object> m_Data;
        private IDictionary<string, object> m_Param;
        private Action<IDictionary<string, object>> m_Callback;

        // run once when the UI closes (set by Hide(Action))
        protected Action m_CB;

        // Parameters given to Initialize (never null; empty when none were given)
        public ReadOnlyDictionary<string, object> Data
        {
            get
            {
                if (m_Data == null)
                {
                    m_Data = new ReadOnlyDictionary<string, object>(null);
                }
                return m_Data;
            }
        }

        // Every transform below this UI (read on demand, so children added later are found too)
        protected IEnumerable<Transform> elements
        {
            get
            {
                return GetComponentsInChildren<Transform>(true).Where(e => e != transform).ToList();
            }
        }

        #region Life cycle

        public virtual void Initialize(IDictionary<string, object> data = null, Action<IDictionary<string, object>> cb = null)
        {
            m_Param = data;
            m_Data = new ReadOnlyDictionary<string, object>(data);
            m_Callback = cb;
        }

        public virtual void Open()
        {
            gameObject.SetActive(true);
            OnOpen();
        }

        public virtual void OnOpen()
        {
        }

        public virtual void Init()
        {
        }

        public virtual void ExecuteAfterOneFrame()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void Remap()
        {
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
            OnFinal();
        }

        public virtual void Hide(Action cb = null)
        {
            m_CB = cb;
            Hide();
        }

        // Closes without effects; the caller clears its registry itself (UIManager/GameUIManager.CloseAllModals)
        public virtual void HideImmediately()
        {
            gameObject.SetActive(false);
            InvokeCallbacks();
        }

        public virtual void OnFinal()
        {
            InvokeCallbacks();
        }

        private void InvokeCallbacks()
        {
            Action cb = m_CB;
            Action<IDictionary<string, object>> callback = m_Callback;
            m_CB = null;
            m_Callback = null;

            if (cb != null)
            {
                cb();
            }
            if (callback != null)
            {
                callback(m_Param ?? new Dictionary<string, object>());
            }
        }

        #endregion

        #region Elements

        public T GetElement<T>(string name) where T : Component
        {
            return elements.Where(e => e.name == name).Select(e => e.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public List<T> GetElements<T>() where T : Component
        {
            return GetComponentsInChildren<T>(true).ToList();
        }

        #endregion
    }
}
