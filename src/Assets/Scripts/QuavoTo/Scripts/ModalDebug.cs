/*
 * Builds a debug settings modal whose rows switch the dev server, delete the cache, open the news
 * web view, reset flags or assets on the server, and grant Ruby or Ticket amounts. Init destroys
 * the rows from any earlier build, and ExecuteAfterOneFrame rebuilds them one frame later. Every
 * separator and row is recorded in m_SettingObjList so that the next clear can remove it. Each
 * server request shows a loading overlay, which is hidden in both the success and the failure
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Mosframe;
using UnityEngine.UI;
using GameStyle;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
	public class ModalDebug : GNUIModal
	{
	    [SerializeField] Transform m_Content;

	    Texture2D texture;

	    /// <summary>
	    /// Holds every separator and row built by LoadItems, so that ClearObjects can destroy
	    /// exactly those objects.
	    /// </summary>
	    List<GameObject> m_SettingObjList = new List<GameObject>();

	    public override void Init()
	    {
	        base.Init();
	        // Clearing here, before ExecuteAfterOneFrame calls LoadItems, keeps a reopened modal
	        // from showing each row twice.
	        ClearObjects();
	    }

	    public override void ExecuteAfterOneFrame()
	    {
	        base.ExecuteAfterOneFrame();
	        LoadItems();
	    }

	    void ClearObjects()
	    {
	        // Destroys each recorded object and then empties the list, so a second call finds
	        // nothing left to destroy.
	        foreach(var obj in m_SettingObjList)
	        {
	            UnityEngine.GameObject.Destroy(obj);
	        }
	        m_SettingObjList.Clear();
	    }

	    IEnumerator DeleteCache()
	    {
	        // The overlay can come back null, so it is hidden only when it exists, after the cache
	        // folder is deleted and half a second has passed.
	        var loading = GlobalSceneManager.ShowLoading(false);
	        FileUtil.Delete(FileIOManager.TemporaryCachePath);
	        yield return new WaitForSeconds(0.5f);
	        if(loading != null)
	        {
	            loading.Hide();
	        }
	    }

	    void LoadItems()
	    {
	        // The toggle starts at the stored UseDev value. A change saves it, reloads the local
	        // and status data, and then reloads the login scene so the game starts again under the
	        // new setting.
	        AddSettingItemToggle("use Dev Server: ", UserDataManager.Instance.UseDev, (newVal) => {
	            UserDataManager.Instance.UseDev = newVal;
	            UserDataManager.Instance.SaveUserLocalData();
	            UserDataManager.Instance.LoadUserLocalData();
	            UserDataManager.Instance.LoadUserStatusData();
	            GlobalSceneManager.ReloadLoginScene();
	        });
	        AddLine();
	        AddSettingItem(
	            "Delete Cache Files",
	            () => StartCoroutine(DeleteCache())
	        );
	        AddLine();
	        AddSettingItem(
	            "Open Web View",
	            () => ModalNews.Show()
	        );
	        AddLine();

	        AddSettingItem(
	            "Init Flag",
	            () => {
	                var loading = GlobalSceneManager.ShowLoading();
	                // On success the overlay is hidden and the login scene is reloaded. On failure
	                // the overlay is only hidden and the current scene stays.
	                ApiManager.Instance.RequestDebugInit(() => {
	                    if(loading != null)
	                    {
	                        loading.Hide();
	                    }
	                    GlobalSceneManager.ReloadLoginScene();
	                }, () => {
	                    if(loading != null)
	                    {
	                        loading.Hide();
	                    }
	                });
	            }
	        );
	        AddLine();

	        AddSettingItem(
	            "Init Assets",
	            () => {
	                var loading = GlobalSceneManager.ShowLoading();
	                // Both callbacks only hide the overlay, so this reset never reloads a scene.
	                ApiManager.Instance.RequestDebugAssetInit(() => {
	                    if(loading != null)
	                    {
	                        loading.Hide();
	                    }
	                }, () => {
	                    if(loading != null)
	                    {
	                        loading.Hide();
	                    }
	                });
	            }
	        );

	        // Accepts only a string that parses as an int greater than zero: "12" passes, while
	        // "0", "-3" and "abc" fail.
	        Func<string, bool> validate = (value) =>
	        {
	            int amount;
	            if(!int.TryParse(value, out amount))
	            {
	                return false;
	            }
	            return amount > 0;
	        };
	        AddLine();
	        // Parses the value a second time. A string that is not an integer sends nothing, and
	        // otherwise the amount is granted as the KIRA_STAR item.
	        Action<string> cbRubyOK = (value) =>
	        {
	            int amount;
	            if(int.TryParse(value, out amount))
	            {
	                var loading = GlobalSceneManager.ShowLoading();
	                ApiManager.Instance.RequestDebugAssetGrant(
	                    (int)ConstValues.UserItemIdType.KIRA_STAR,
	                    amount,
	                    () => {
	                        if(loading != null)
	                        {
	                            loading.Hide();
	                        }
	                    }, () => {
	                        if(loading != null)
	                        {
	                            loading.Hide();
	                        }
	                    }
	                );
	            }
	        };
	        AddSettingItem(
	            "Ruby付与",
	            () => {
	                // In game, the callback and validator reach ModalInput through the "cbOk" and
	                // "validateFunc" keys. Outside the game, UIManager's input modal receives them
	                // together with a prompt and two empty strings.
	                if(GameManager.Instance.IsInGame)
	                {
	                    IDictionary<string, object> data = new Dictionary<string, object>();
	                    data.Add("cbOk", cbRubyOK);
	                    data.Add("validateFunc", validate);
	                    GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data);
	                }
	                else
	                {
	                    UIManager.ShowInputModal(
	                        "付与するRuby数",
	                        cbRubyOK,
	                        validate,
	                        string.Empty,
	                        string.Empty);
	                }
	            }
	        );
	        AddLine();
	        // Works like the Ruby callback, but grants the TICKET item.
	        Action<string> cbTicketOK = (value) =>
	        {
	            int amount;
	            if(int.TryParse(value, out amount))
	            {
	                var loading = GlobalSceneManager.ShowLoading();
	                ApiManager.Instance.RequestDebugAssetGrant(
	                    (int)ConstValues.UserItemIdType.TICKET,
	                    amount,
	                    () => {
	                        if(loading != null)
	                        {
	                            loading.Hide();
	                        }
	                    }, () => {
	                        if(loading != null)
	                        {
	                            loading.Hide();
	                        }
	                    }
	                );
	            }
	        };
	        AddSettingItem(
	            "Ticket付与",
	            () => {
	                if(GameManager.Instance.IsInGame)
	                {
	                    IDictionary<string, object> data = new Dictionary<string, object>();
	                    data.Add("cbOk", cbTicketOK);
	                    data.Add("validateFunc", validate);
	                    GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data);
	                }
	                else
	                {
	                    UIManager.ShowInputModal(
	                        "付与するTicket数",
	                        cbTicketOK,
	                        validate,
	                        string.Empty,
	                        string.Empty);
	                }
	            }
	        );
	    }

	    void AddLine()
	    {
	        // Places a separator prefab under m_Content and records it so that it is cleared along
	        // with the rows.
	        var obj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
	        m_SettingObjList.Add(obj);
	    }
	    void AddSettingItem(string title, Action cb = null)
	    {
	        // Hands the title and click action to the SettingItem prefab through the parameter
	        // dictionary. cb may be null.
	        IDictionary<string, object> param = new Dictionary<string, object>();
	        param["title"] = title;
	        param["OnClick"] = cb;
	        var comp = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, param);
	        m_SettingObjList.Add(comp.gameObject);
	    }

	    void AddSettingItemToggle(string title, bool toggleVar, Action<bool> cb = null)
	    {
	        IDictionary<string, object> param = new Dictionary<string, object>();
	        var comp = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, param);
	        var tgl = comp.GetComponentInChildren<Toggle>();
	        // isOn is set before the listener is added, so applying the stored value does not fire
	        // cb. For the dev-server row, firing it would reload the login scene as soon as the
	        // modal opens.
	        tgl.isOn = toggleVar;
	        param["title"] = title;
	        // The click action reads tgl.isOn at the moment of the click rather than the toggleVar
	        // value captured when the row was built.
	        param["OnClick"] = new Action(() => {
	            if(cb != null)
	            {
	                cb(tgl.isOn);
	            }
	        });
	        tgl.onValueChanged.AddListener(newVal => {
	            if(cb != null)
	            {
	                cb(newVal);
	            }
	        });
	        m_SettingObjList.Add(comp.gameObject);
	    }

	    public static void Show()
	    {
	        // Chooses the in-game modal manager or the out-of-game one, based on
	        // GameManager.IsInGame.
	        if(GameManager.Instance.IsInGame)
	        {
	            GameUIManager.ShowModal<ModalDebug>(ENGINE_V1_COMPONENT.IN_GAME_SETTINGS_DEBUG_UI);
	        }
	        else
	        {
	            UIManager.ShowModal<ModalDebug>(ENGINE_V1_COMPONENT.IN_GAME_SETTINGS_DEBUG_UI);
	        }
	    }
	}
}
