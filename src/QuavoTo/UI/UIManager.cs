/*
 * Runs a layered Unity UI in which screens, windows, headers and footers are loaded from prefabs
 * under their own parent transforms and cached by name, while modals are loaded fresh on each call
 * and keyed by a rising Order number. Changing the screen closes every window and hides the other
 * screens. Changing the window fades out the screen layer, hides the other windows and pushes the
 * window onto a history stack, which OnBackWindow pops to return to the previous window or to the
 * last screen. Showing a modal may hide the older ones, and hiding a modal brings back the highest
 * remaining one and its camera overlay. The static methods all reach state through the singleton
 * Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace QuavoTo
{
    /*
     * UIManager
     * 
     * [UI] => [Screens] => [Windows(pages) ... ] display with <screen overlay>
     *                  => [Modals] .. as popups/alert/message display with <modal overlay>
     * 
    */
    public class UIManager : SingletonMonoBehaviour<UIManager>, GlobalSceneManager.IModalInterface
    {
        /// <summary>
        /// Parent transforms for each layer; loaded prefabs are parented here, and ClearAllItem
        /// destroys their children.
        /// </summary>
        [SerializeField] Transform m_HeaderObj;
        [SerializeField] Transform m_FooterObj;
        [SerializeField] Transform m_ScreenObj;
        [SerializeField] Transform m_windowObj;
        [SerializeField] public Transform m_ModalObj;

        /// <summary>
        /// Its CanvasGroup.blocksRaycasts is switched off while any modal is open, so clicks cannot
        /// reach screens or windows beneath it.
        /// </summary>
        [SerializeField] internal Transform m_CanvasObj;
        /// <summary>
        /// Carries the ScreenOverlay and Blur image effects that SwitchUIState toggles; Activate
        /// enables or disables the whole camera.
        /// </summary>
        [SerializeField] internal Camera UICamera;

        /// <summary>
        /// When set in the inspector, Awake destroys whatever was already placed under the layer
        /// parents and empties the caches.
        /// </summary>
        public bool                                  clearInterfaces;

        /// <summary>
        /// Screens and windows are keyed by the resource path passed to ChangeScreen/ChangeWindow;
        /// headers and footers by prefab name.
        /// </summary>
        IDictionary<string, GNUIBase>                m_screens = new Dictionary<string, GNUIBase>();
        IDictionary<string, GNUIBase>                m_windows = new Dictionary<string, GNUIBase>();
        IDictionary<string, GNUIBase>                m_headers = new Dictionary<string, GNUIBase>();
        IDictionary<string, GNUIBase>                m_footers = new Dictionary<string, GNUIBase>();
        /// <summary>
        /// Keys equal each modal's Order, which is why HideModal can look a modal up with
        /// m_modals[maxOrder].
        /// </summary>
        IDictionary<int, GNUIBase>                   m_modals = new Dictionary<int, GNUIBase>();
        
        /// <summary>
        /// The top entry is the window currently shown; repeated opens of the same window are not
        /// stacked twice in a row.
        /// </summary>
        Stack<WindowInfo>                            m_windowHistory = new Stack<WindowInfo>();
        /// <summary>
        /// Remembered by ChangeScreen so OnBackWindow can reopen the screen once the window history
        /// runs out.
        /// </summary>
        string                                       m_activeScreenName = null;

        void Awake()
        {
            // A missing GameManager means this scene was started on its own, so the app is sent to
            // GlobalScene to set the globals up first.
            if (SingletonMonoBehaviour<GameManager>.Instance == null)
            {
                SceneManager.LoadScene("GlobalScene");
            }

            if(clearInterfaces)
            {
                ClearAllItem();
            }
        }
        void Start()
        {
            // no game manager: Awake has sent the app to GlobalScene, which replaces this scene
            if (SingletonMonoBehaviour<GameManager>.Instance == null)
            {
                return;
            }
            // The first screen is loaded by resource path, then this manager is registered as the
            // modal interface.
            ChangeScreen("Prefabs/Screens/IndividualScreen");
            GlobalSceneManager.RegisterModalInterface(this);

            // Safe-area insets are applied to the modal, header, window and screen parents; the
            // footer parent is not adjusted here.
            DeviceUtil.ApplySafeArea(m_ModalObj);
            DeviceUtil.ApplySafeArea(m_HeaderObj);
            DeviceUtil.ApplySafeArea(m_windowObj);
            DeviceUtil.ApplySafeArea(m_ScreenObj);

            // Passing true also reaches inactive children; matchWidthOrHeight 1 scales by height
            // in portrait and 0 by width in landscape.
            GetComponentsInChildren<CanvasScaler>(true).ForEach(cs =>
            {
                cs.referenceResolution = GameManager.Instance.individualConfig.defaultResolution;
                cs.matchWidthOrHeight = GameManager.Instance.individualConfig.isPortrait ? 1 : 0;
            });
        }

        /// <summary>
        /// Turns the UI camera, modal layer visibility and main canvas input on or off together.
        /// </summary>
        public void Activate(bool value)
        {
            UICamera.enabled = value;

            EnableModal(value);
            m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = value;
        }

        /// <summary>
        /// Destroys every loaded layer object and empties the caches, so later Change calls load
        /// prefabs again; window history and the active screen name are kept.
        /// </summary>
        public static void ClearAllItem()
        {
            UIManager.Instance.m_ScreenObj.DestroyChildren();
            UIManager.Instance.m_windowObj.DestroyChildren();
            UIManager.Instance.m_ModalObj.DestroyChildren();

            UIManager.Instance.m_HeaderObj.DestroyChildren();
            UIManager.Instance.m_FooterObj.DestroyChildren();
            UIManager.Instance.m_screens.Clear();
            UIManager.Instance.m_windows.Clear();
            UIManager.Instance.m_modals.Clear();
            UIManager.Instance.m_headers.Clear();
            UIManager.Instance.m_footers.Clear();
        }

        void Update()
        {
            
        }

        /// <summary>
        /// Maps an overlay type onto the camera effects: NONE turns both off, GRAY only the
        /// soft-light overlay, BLUR only the blur, GRAY_BLUR both; unknown values act like NONE.
        /// </summary>
        public void SwitchUIState(GNUIBase.OVERLAY_TYPE type)
        {
            var scrOverlay = UICamera.GetComponent<ScreenOverlay>();
            var blur = UICamera.GetComponent<Blur>();

            // Cameras without both effects are left unchanged.
            if (blur == null || scrOverlay == null)
            {
                return;
            }

            switch (type)
            {
                case GNUIBase.OVERLAY_TYPE.NONE:
                    blur.enabled = false;
                    scrOverlay.enabled = false;
                    break;

                case GNUIBase.OVERLAY_TYPE.GRAY:
                    blur.enabled = false;
                    scrOverlay.enabled = true;
                    scrOverlay.blendMode = ScreenOverlay.OverlayBlendMode.SoftLight;
                    break;

                case GNUIBase.OVERLAY_TYPE.BLUR:
                    blur.enabled = true;
                    scrOverlay.enabled = false;
                    break;

                case GNUIBase.OVERLAY_TYPE.GRAY_BLUR:
                    blur.enabled = true;
                    scrOverlay.enabled = true;
                    scrOverlay.blendMode = ScreenOverlay.OverlayBlendMode.SoftLight;
                    break;

                default:
                    blur.enabled = false;
                    scrOverlay.enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Returns the first active screen in dictionary enumeration order, or null when none is
        /// active.
        /// </summary>
        public static GNUIBase GetActiveScreen()
        {
            foreach (KeyValuePair<string, GNUIBase> screen in SingletonMonoBehaviour<UIManager>.Instance.m_screens)
            {
                if (screen.Value.gameObject.activeSelf)
                {
                    return screen.Value;
                }
            }
            return null;
        }
        
        public static GNUIBase GetActiveWindow()
        {
            foreach (KeyValuePair<string, GNUIBase> window in SingletonMonoBehaviour<UIManager>.Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    return window.Value;
                }
            }
            return null;
        }

        public static GNUIBase GetActiveFooter()
        {
            foreach (KeyValuePair<string, GNUIBase> footer in SingletonMonoBehaviour<UIManager>.Instance.m_footers)
            {
                if (footer.Value.gameObject.activeSelf)
                {
                    return footer.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a screen that has not been loaded yet.
        /// </summary>
        public static GNUIBase FindScreen(string name)
        {
            if (SingletonMonoBehaviour<UIManager>.Instance.m_screens.ContainsKey(name))
            {
                return SingletonMonoBehaviour<UIManager>.Instance.m_screens[name];
            }
            return null;
        }

        public static GNUIBase FindWindow(string name)
        {
            if (SingletonMonoBehaviour<UIManager>.Instance.m_windows.ContainsKey(name))
            {
                return SingletonMonoBehaviour<UIManager>.Instance.m_windows[name];
            }
            return null;
        }

        /// <summary>
        /// Only alpha and interactable change; the screen objects stay active and blocksRaycasts is
        /// untouched.
        /// </summary>
        public static void EnableScreen(bool enabled)
        {
            CanvasGroup canvasGroup = SingletonMonoBehaviour<UIManager>.Instance.m_ScreenObj.GetComponent<CanvasGroup>();
            canvasGroup.alpha = enabled ? 1 : 0;
            canvasGroup.interactable = enabled;
        }

        public static void EnableModal(bool enabled)
        {
            CanvasGroup canvasGroup = SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj.GetComponent<CanvasGroup>();
            canvasGroup.alpha = enabled ? 1 : 0;
            canvasGroup.interactable = enabled;
        }

        /// <summary>
        /// Closes every window and clears the history first, then loads the screen on first use,
        /// initialises it with param and callback and hides every other active screen.
        /// </summary>
        public static void ChangeScreen(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null)
        {
            EnableScreen(true);
            CloseAllWindows();
            // loaded screen not found, instantiate screen
            if (!SingletonMonoBehaviour<UIManager>.Instance.m_screens.ContainsKey(name))
            {
                SingletonMonoBehaviour<UIManager>.Instance.m_screens.Add(name, GNUIManager.LoadUIBase(name, SingletonMonoBehaviour<UIManager>.Instance.m_ScreenObj, null, false));
            }

            // for each screen instantiated ..
            foreach (KeyValuePair<string, GNUIBase> screen in SingletonMonoBehaviour<UIManager>.Instance.m_screens)
            {
                // if screen found ..
                if (screen.Key == name)
                {
                    // update it
                    GNUIManager.InitialiseUI(screen.Value, param, callback);
                }
                // else, if it's active ..
                else if (screen.Value.gameObject.activeSelf)
                {
                    // hide it
                    screen.Value.Hide();
                }
            }
            // Stored after the switch so OnBackWindow can come back to this screen.
            SingletonMonoBehaviour<UIManager>.Instance.m_activeScreenName = name;
        }
        
        /// <summary>
        /// Fades out the screen layer, loads the window on first use, initialises it and hides the
        /// other active windows.
        /// </summary>
        public static void ChangeWindow(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null)
        {
            EnableScreen(false);
            // windows not found, instantiate new window .. 
            if (!SingletonMonoBehaviour<UIManager>.Instance.m_windows.ContainsKey(name))
            {
                SingletonMonoBehaviour<UIManager>.Instance.m_windows.Add(name, GNUIManager.LoadUIBase(name, SingletonMonoBehaviour<UIManager>.Instance.m_windowObj, null, false));
            }

            // for each window instantiated ..
            foreach (KeyValuePair<string, GNUIBase> window in SingletonMonoBehaviour<UIManager>.Instance.m_windows)
            {
                // if window found ..
                if (window.Key == name)
                {
                    // Pushes only if the top entry names a different window. For example, with
                    // history [A(p1)], calling ChangeWindow(A, p2) pushes nothing, so a later
                    // return to A through OnBackWindow uses p1.
                    if (SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Count == 0 || !SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Peek().name.Equals(name))
                    {
                        WindowInfo info = new WindowInfo();
                        info.name = name;
                        info.param = param;
                        SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Push(info);
                    }

                    // update it .. 
                    GNUIManager.InitialiseUI(window.Value, param, callback);
                }
                // else if window is active .. 
                else if (window.Value.gameObject.activeSelf)
                {
                    // hide it .. 
                    window.Value.Hide();
                }
            }
        }
        
        //show other modals (default)
        public static GNUIBase ShowModal(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
        {
            // Each call loads a new instance. The prefab must carry a GNUIModal, or the as cast
            // gives null and the next line throws.
            GNUIModal modal = GNUIManager.LoadUIBase(name, SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj, null, false) as GNUIModal;
            modal.HideOtherModals       = hideOtherModals;

            return ShowModal(modal, param, callback);
        }

        /// <summary>
        /// Same as the string overload, but loads through the typed LoadUIBase&lt;T&gt;; T must
        /// still resolve to a GNUIModal.
        /// </summary>
        public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            GNUIModal modal = GNUIManager.LoadUIBase<T>(name, SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj, null, false) as GNUIModal;
            modal.HideOtherModals       = hideOtherModals;

            return ShowModal(modal, param, callback);
        }
        /// <summary>
        /// Same as the other overloads, but instantiates from a prefab object instead of a name.
        /// </summary>
        public static GNUIBase ShowModal(GameObject obj, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
        {
            GNUIModal modal = GNUIManager.LoadUIBase(obj, SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj, null, false) as GNUIModal;
            modal.HideOtherModals       = hideOtherModals;

            return ShowModal(modal, param, callback);
        }

        /// <summary>
        /// Gives the modal the next Order, optionally deactivates the older modals, registers and
        /// initialises it, applies its overlay and blocks input to the main canvas.
        /// </summary>
        public static GNUIBase ShowModal(GNUIModal modal, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null)
        {
            int maxOrder = 0;
            foreach(var item in SingletonMonoBehaviour<UIManager>.Instance.m_modals)
            {
                maxOrder = Math.Max(maxOrder, item.Value.Order);
            }
            // New Order is one above the highest present, or 1 when empty. For example, orders
            // {1,2} give 3; after 3 and 2 are hidden, {1} gives 2 again.
            modal.Order = (SingletonMonoBehaviour<UIManager>.Instance.m_modals.Count > 0) ? (maxOrder + 1) : 1;

            // Older modals are only deactivated and stay in m_modals, so HideModal can reactivate
            // the top one later; overrideBackHidingModals set to FALSE keeps them visible.
            foreach (KeyValuePair<int, GNUIBase> modalItem in SingletonMonoBehaviour<UIManager>.Instance.m_modals)
            {
                if(modal.HideOtherModals)
                {
                    if (GlobalSceneManager.overrideBackHidingModals != GlobalSceneManager.HidingModalsOverride.FALSE)
                    {
                        modalItem.Value.gameObject.SetActive(false);
                    }
                }
            }
            // Added after the hiding loop so the new modal is not deactivated along with the
            // others.
            SingletonMonoBehaviour<UIManager>.Instance.m_modals.Add(modal.Order, modal);

            GNUIManager.InitialiseUI(modal, param, callback);

            SingletonMonoBehaviour<UIManager>.Instance.SwitchUIState(modal.OverlayType);

            // Restored only by HideModal when the last modal is removed, or by Activate(true).
            SingletonMonoBehaviour<UIManager>.Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = false;
            return modal;
        }

        /// <summary>
        /// Removes the entry for order without touching that modal's GameObject, then reactivates
        /// and resumes the highest remaining modal and applies its overlay. For example, with
        /// {1,2,3}, hiding 3 brings back 2. Unknown orders are ignored.
        /// </summary>
        public static void HideModal(int order)
        {
            if (!SingletonMonoBehaviour<UIManager>.Instance.m_modals.ContainsKey(order))
            {
                return;
            }
            SingletonMonoBehaviour<UIManager>.Instance.m_modals.Remove(order);

            if (SingletonMonoBehaviour<UIManager>.Instance.m_modals.Count > 0)
            {
                int maxOrder = 0;
                foreach (var item in SingletonMonoBehaviour<UIManager>.Instance.m_modals)
                {
                    maxOrder = Math.Max(maxOrder, item.Value.Order);
                }
                foreach (KeyValuePair<int, GNUIBase> modalItem in SingletonMonoBehaviour<UIManager>.Instance.m_modals)
                {
                    // Every entry is a GNUIModal, because only ShowModal adds to m_modals.
                    GNUIModal modal = modalItem.Value as GNUIModal;
                    if (modal.Order == maxOrder)
                    {
                        modal.gameObject.SetActive(true);
                        modalItem.Value.Resume();
                    }
                }
                SingletonMonoBehaviour<UIManager>.Instance.SwitchUIState(SingletonMonoBehaviour<UIManager>.Instance.m_modals[maxOrder].OverlayType);
            }
            else
            {
                // With no modal left, input returns to the main canvas and all camera effects turn
                // off.
                SingletonMonoBehaviour<UIManager>.Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = true;
                SingletonMonoBehaviour<UIManager>.Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
            }
        }

        /// <summary>
        /// Resumes every active window, not just one.
        /// </summary>
        public void ResumeActiveWindow()
        {
            foreach (KeyValuePair<string, GNUIBase> window in SingletonMonoBehaviour<UIManager>.Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    window.Value.Resume();
                }
            }
        }

        /// <summary>
        /// Restores the screen layer, drops the whole history and hides the active windows; their
        /// objects stay cached for reuse.
        /// </summary>
        public static void CloseAllWindows()
        {
            EnableScreen(true);
            SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Clear();
            foreach (KeyValuePair<string, GNUIBase> window in SingletonMonoBehaviour<UIManager>.Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    window.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Does nothing when overrideBackHidingModals is FALSE. Otherwise it hides the active
        /// modals at once, then destroys every modal object, including ones hidden by newer modals.
        /// </summary>
        public static void CloseAllModals()
        {
            if (GlobalSceneManager.overrideBackHidingModals == GlobalSceneManager.HidingModalsOverride.FALSE)
            {
                return;
            }

            SingletonMonoBehaviour<UIManager>.Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
            foreach (KeyValuePair<int, GNUIBase> modal in SingletonMonoBehaviour<UIManager>.Instance.m_modals)
            {
                if (modal.Value.gameObject.activeSelf)
                {
                    modal.Value.HideImmediately();
                }
            }
            SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj.DestroyChildren();
            SingletonMonoBehaviour<UIManager>.Instance.m_modals.Clear();
        }

        /// <summary>
        /// The top of the history is the current window, so it is popped first. The entry below is
        /// popped too, because ChangeWindow pushes it again. For example, [A,B,C] becomes [A,B]
        /// with B shown.
        /// </summary>
        public static void OnBackWindow()
        {
            // remove last window in history
            if (SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Count == 0)
            {
                return;
            }
            SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Pop();
            // switch to previous window opened .. 
            if (SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Count > 0)
            {
                // Only name and param are stored, so the window is reopened without its original
                // callback.
                WindowInfo info = SingletonMonoBehaviour<UIManager>.Instance.m_windowHistory.Pop();
                ChangeWindow(info.name, info.param);
            }
            else//switch to current screen
            {
                // Pops to an empty history by reinitialising the remembered screen.
                CloseAllWindows();
                ChangeScreen(SingletonMonoBehaviour<UIManager>.Instance.m_activeScreenName);
            }
        }

        /// <summary>
        /// Keyed by prefab name, so a second prefab with the same name reuses the first one's
        /// loaded header. The header is initialised without parameters.
        /// </summary>
        public static void ChangeHeader(GameObject pref)
        {
            string name = pref.name;
            if (!SingletonMonoBehaviour<UIManager>.Instance.m_headers.ContainsKey(name))
            {
                SingletonMonoBehaviour<UIManager>.Instance.m_headers.Add(name, GNUIManager.LoadUIBase(pref, SingletonMonoBehaviour<UIManager>.Instance.m_HeaderObj, null, false));
            }

            foreach (KeyValuePair<string, GNUIBase> header in SingletonMonoBehaviour<UIManager>.Instance.m_headers)
            {
                if (header.Key == name)
                {
                    GNUIManager.InitialiseUI(header.Value);
                }
                else if (header.Value.gameObject.activeSelf)
                {
                    header.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Hides the active headers but keeps them cached for the next ChangeHeader.
        /// </summary>
        public static void HideHeaders()
        {
            foreach (KeyValuePair<string, GNUIBase> header in SingletonMonoBehaviour<UIManager>.Instance.m_headers)
            {
                if (header.Value.gameObject.activeSelf)
                {
                    header.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Works like ChangeHeader but under the footer parent and cache.
        /// </summary>
        public static void ChangeFooter(GameObject pref)
        {
            string name = pref.name;
            if (!SingletonMonoBehaviour<UIManager>.Instance.m_footers.ContainsKey(name))
            {
                SingletonMonoBehaviour<UIManager>.Instance.m_footers.Add(name, GNUIManager.LoadUIBase(pref, SingletonMonoBehaviour<UIManager>.Instance.m_FooterObj, null, false));
            }

            foreach (KeyValuePair<string, GNUIBase> footer in SingletonMonoBehaviour<UIManager>.Instance.m_footers)
            {
                if (footer.Key == name)
                {
                    GNUIManager.InitialiseUI(footer.Value);
                }
                else if (footer.Value.gameObject.activeSelf)
                {
                    footer.Value.Hide();
                }
            }
        }

        public static void HideFooters()
        {
            foreach (KeyValuePair<string, GNUIBase> footer in SingletonMonoBehaviour<UIManager>.Instance.m_footers)
            {
                if (footer.Value.gameObject.activeSelf)
                {
                    footer.Value.Hide();
                }
            }
        }

        /// <summary>
        /// The modal prefab reads the "cbOk" and "message" keys; a null cbOk is stored as a null
        /// value.
        /// </summary>
        public void ShowConfirmModal(string message, Action cbOk = null, bool hideOtherModals = true)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("cbOk", cbOk);            
            param.Add("message", message);

            ShowModal(ModalName.MODAL_CONFIRM, param, null, hideOtherModals);
        }

        public void ShowShop(IDictionary<string, object> param)
        {
            ShowModal<ModalShop>(ModalName.MODAL_SHOP, param, null);
        }

        /// <summary>
        /// Shows the loading modal with an empty parameter set and returns the loaded instance.
        /// </summary>
        public GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            return ShowModal(ModalName.MODAL_LOADING, param, null, hideOtherModals);
        }

        /// <summary>
        /// The default name comes from the in-game name, then the local user's default name, then
        /// the localized DEFAULT_FEMALE_NAME. Confirming stores the value as the character name
        /// after StringUtil validation.
        /// </summary>
        public static void OpenInputNickName(bool allowHide = false)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("allowHide", allowHide);
            param.Add("title", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("SETTING_NAME"));
            param.Add("message", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("INPUT_NAME"));
            param.Add("placeholder", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NAME"));
            Action<string> cbOk = (value) =>{
                SingletonMonoBehaviour<UserDataManager>.Instance.SetCharacterName(value);
            };
            param.Add("cbOk", cbOk);
            string defaultValue = SingletonMonoBehaviour<GameManager>.Instance.InGameName;

            if(string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DefaultName;
                if (string.IsNullOrEmpty(defaultValue))
                {
                    defaultValue = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DEFAULT_FEMALE_NAME");
                }                
            }

            param.Add("defaultValue", defaultValue);
            Func<string, bool> validateFunc = (name) =>{
                return StringUtil.NickNameValidae(name);
            };
            param.Add("validateFunc", validateFunc);

            ShowModal<ModalInput>(ModalName.MODAL_INPUT, param);
        }
        /// <summary>
        /// Both callbacks are passed even when null, so the modal always finds the "cbOk" and
        /// "cbCancel" keys.
        /// </summary>
        public static void ShowMessageModal(string message, Action cbOk = null, Action cbCancel = null)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("cbOk", cbOk);
            param.Add("cbCancel", cbCancel);            
            param.Add("message", message);

            ShowModal(ModalName.MODAL_MESSAGE, param);
        }

        /// <summary>
        /// Passes the message, callbacks, validator and placeholder/default text to the input modal
        /// under fixed keys.
        /// </summary>
        public static void ShowInputModal(string message, Action<string> cbOk = null, Func<string, bool> validateFunc = null, string placeholder = "", string defaultValue = "")
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            param.Add("cbOk", cbOk);                        
            param.Add("message", message);
            param.Add("placeholder", placeholder);            
            param.Add("defaultValue", defaultValue);
            param.Add("validateFunc", validateFunc);

            ShowModal<ModalInput>(ModalName.MODAL_INPUT, param);
        }

        /// <summary>
        /// Opens through ChangeWindow, so the page joins the back history with its character_id.
        /// </summary>
        public static void OpenCharacterPage(int characterId)
        {
            IDictionary<string, object> param = new Dictionary<string, object>() {
                {"character_id", characterId},
            };
            ChangeWindow(WindowName.CHARACTER_PAGE, param);
        }

        public static void OpenEpisodePage(int episodeId)
        {
            IDictionary<string, object> param = new Dictionary<string, object>() {
                {"episode_id", episodeId}
            };
            ChangeWindow(WindowName.EPISODE_PAGE, param);
        }

        /// <summary>
        /// Passes drama_id to the PRODUCT_PAGE window.
        /// </summary>
        public static void OpenDramaPage(int dramaId)
        {
            IDictionary<string, object> param = new Dictionary<string, object>() {
                {"drama_id", dramaId}
            };
            ChangeWindow(WindowName.PRODUCT_PAGE, param);
        }

        public static void OpenNews()
        {
            ShowModal(ModalName.MODAL_NEWS);
        }
        /// <summary>
        /// Opens the same news modal as OpenNews, with no parameters.
        /// </summary>
        public static void OpenNewsDetails()
        {
            ShowModal(ModalName.MODAL_NEWS);
        }

        public void ShowGiftTicketAnim(Action cb = null)
        {
            if (cb != null)
            {
                cb();
            }
        }

        /// <summary>
        /// cb runs whenever the heart prize modal invokes its callback; the data it passes is
        /// ignored.
        /// </summary>
        public void ShowGiftHeartAnim(Action cb = null)
        {
            IDictionary<string, object> param = new Dictionary<string, object>();
            Action<IDictionary<string, object>> callback = (IDictionary<string, object> data) =>
            {
                if(cb != null)
                {
                    cb();
                }
            };

            ShowModal(ModalName.MODAL_HEART_PRIZE, param, callback);
        }

        /// <summary>
        /// One back-history entry: the window's resource name and the parameters it was opened
        /// with.
        /// </summary>
        public class WindowInfo
        {
            public string name;
            public IDictionary<string, object> param;
        }
    }
}
