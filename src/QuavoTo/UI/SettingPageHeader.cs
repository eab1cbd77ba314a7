/*
 * Header for the settings screen. Back goes to the top screen, and Init loads each ItemList prefab
 * into AssetItem only when AssetItem is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuavoTo
{
    public class SettingPageHeader : GNUIHeader
    {
        [SerializeField]
        private Transform AssetItem;
        [SerializeField]
        private List<GameObject> ItemList;

        public SettingPageHeader ()
        {
        }
        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
        }

        public override void Init()
        {
            base.Init();
            // Guard keeps repeated Init calls from duplicating items.
            if (AssetItem.childCount == 0)
            {
                foreach (GameObject prefab in ItemList)
                {
                    GNUIManager.LoadUIBase(prefab, AssetItem);
                }
            }
        }
    }
}
