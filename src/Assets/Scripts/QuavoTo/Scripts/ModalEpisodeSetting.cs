/*
 * Builds the settings modal for one episode from the DramaMasterData and EpisodeMasterData entries
 * in Data. Depending on saved state, it offers a story-progress reset, deletion of the drama's
 * downloaded package, and a per-drama "download all first" toggle. Rows are built one frame after
 * Init and recorded in m_SettingObjList. Resume clears and rebuilds them, so they follow changes
 * such as a deleted package. Destructive actions first ask for confirmation in a message modal.
 */
using UnityEngine;
using System.Collections.Generic;
using GameStyle;

namespace QuavoTo
{
	public class ModalEpisodeSetting : GNUIModal
	{
	    [SerializeField] Transform m_Content;

	    List<GameObject> m_SettingObjList = new List<GameObject>();

	    /// <summary>
	    /// Cached in Init from the user's local data for this drama and updated by the toggle
	    /// callback before it is saved.
	    /// </summary>
	    bool downloadAssetFirstFlg;

	    public override void Init()
	    {
	        base.Init();
	        ClearObjects();
	        // Data must hold a DramaMasterData under this key, or the cast fails before any row is
	        // built.
	        var dramaMasterData = (DramaMasterData)Data["DramaMasterData"];
	        downloadAssetFirstFlg = UserDataManager.Instance.UserLocal.IsDownloadFirst(dramaMasterData.DramaId);
	    }

	    public override void ExecuteAfterOneFrame()
	    {
	        base.ExecuteAfterOneFrame();
	        LoadItems();
	    }

	    void ClearObjects()
	    {
	        foreach(var obj in m_SettingObjList)
	        {
	            Destroy(obj);
	        }
	        m_SettingObjList.Clear();
	    }
	    /// <summary>
	    /// Rebuilding reevaluates ExistsSaveData and ExistAssets, so a row drops out once its
	    /// condition no longer holds.
	    /// </summary>
	    public override void Resume()
	    {
	        ClearObjects();
	        LoadItems();
	    }

	    void ResetPrologueProgress()
	    {
	        UIManager.ShowMessageModal(
	            MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"),
	            () => {
	                // Save data is checked again when the user confirms, because it may have
	                // changed while the message was open.
	                var dmd = (DramaMasterData)Data["DramaMasterData"];
	                var emd = (EpisodeMasterData)Data["EpisodeMasterData"];
	                if(GameManager.Instance.ExistsSaveData(
	                            dmd.DramaId,
	                            emd.EpisodeId,
	                            (int)GameStyleMasterDefine.CONTENTS_TYPE.STORY))
	                {
	                    var ud = GameManager.Instance.LoadSaveData(
	                            dmd.DramaId,
	                            emd.EpisodeId,
	                            (int)GameStyleMasterDefine.CONTENTS_TYPE.STORY);
	                    if(ud != null)
	                    {
	                        var loading = GlobalSceneManager.ShowLoading();
	                        // The overlay is hidden whether the reset request succeeds or fails.
	                        ApiManager.Instance.RequestUserStoryReset(ud, () => {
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
	                }
	            },
	            () => {
	            }
	        );
	    }

	    void DeleteDramaFile()
	    {
	        UIManager.ShowMessageModal(
	            MasterDataManager.Instance.I18N("DRAMA_DATA_DELETE"),
	            () => {
	                StartCoroutine(DeleteAssets());
	            },
	            () => {
	            }
	        );
	    }

	    System.Collections.IEnumerator DeleteAssets()
	    {
	        // Shows the overlay with the same false argument as the cache deletion in the debug
	        // modal, before the package files are deleted.
	        var loading = GlobalSceneManager.ShowLoading(false);
	        var dmd = (DramaMasterData)Data["DramaMasterData"];
	        GameManager.DeleteAssets(dmd.PackageName);
	        yield return new WaitForSeconds(0.5f);
	        if(loading != null)
	        {
	            loading.Hide();
	        }
	        // Rebuilds the rows after the deletion, so the delete row disappears once ExistAssets
	        // returns false for the package.
	        Resume();
	    }

	    void DownloadAllAssets()
	    {
	        UIManager.ShowMessageModal(
	            MasterDataManager.Instance.I18N("DOWNLOAD_ALL_ASSET"),
	            () => {
	            },
	            () => {
	            }
	        );
	    }

	    void LoadItems()
	    {
	        var dmd = (DramaMasterData)Data["DramaMasterData"];
	        var emd = (EpisodeMasterData)Data["EpisodeMasterData"];

	        // ストーリー初期化
	        if(GameManager.Instance.ExistsSaveData(
	                    dmd.DramaId,
	                    emd.EpisodeId,
	                    (int)GameStyleMasterDefine.CONTENTS_TYPE.STORY))
	        {
	            // The reset row appears only when story save data exists for this drama and
	            // episode.
	            AddSettingItem(
	                MasterDataManager.Instance.I18N("EPISODE_RESET"),
	                "Items/SettingItems/ResetItem",
	                () => {
	                    ResetPrologueProgress();
	                }
	            );
	            AddLine();
	        }
	        if(GameManager.ExistAssets(dmd.PackageName))
	        {
	            AddSettingItem(
	                MasterDataManager.Instance.I18N("DATA_DELETE"),
	                "Items/SettingItems/DeleteItem",
	                () => {
	                    DeleteDramaFile();
	                }
	            );
	            AddLine();
	        }
	        // The toggle is always shown. Each change stores the flag for this drama id and saves
	        // local user data right away.
	        AddSettingItemToggle(
	            MasterDataManager.Instance.I18N("DOWNLOAD_ALL_FIRST"),
	            "Items/SettingItems/DownloadAllItem",
	            downloadAssetFirstFlg,
	            flg => {
	                downloadAssetFirstFlg = flg;
	                UserDataManager.Instance.UserLocal.SetDownloadFirstFlg(dmd.DramaId, downloadAssetFirstFlg);
	                UserDataManager.Instance.SaveUserLocalData();
	            }
	        );
	    }

	    void AddLine()
	    {
	        var obj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
	        m_SettingObjList.Add(obj);
	    }
	    /// <summary>
	    /// item selects the prefab path, which defaults to the plain setting row, and cb may be
	    /// null.
	    /// </summary>
	    void AddSettingItem(string title, string item = "Items/SettingItem", System.Action cb = null)
	    {
	        IDictionary<string, object> param = new Dictionary<string, object>();
	        param["title"] = title;
	        param["OnClick"] = cb;
	        var comp = GNUIManager.LoadUIBase(item, m_Content, param);
	        m_SettingObjList.Add(comp.gameObject);
	    }
	    void AddSettingItemToggle(string title, string item, bool toggleVar, System.Action<bool> cb = null)
	    {
	        IDictionary<string, object> param = new Dictionary<string, object>();
	        var comp = GNUIManager.LoadUIBase(item, m_Content, param);
	        var tgl = comp.GetComponentInChildren<UnityEngine.UI.Toggle>();
	        // The stored flag is applied before the listener is attached, so opening the modal
	        // does not save it again.
	        tgl.isOn = toggleVar;
	        param["title"] = title;
	        param["OnClick"] = new System.Action(() => {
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
	}
}
