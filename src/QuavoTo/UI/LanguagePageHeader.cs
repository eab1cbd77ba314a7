/*
 * Header for the language settings screen. Back returns to the settings screen, and Init fills an
 * empty AssetItem with one instance of each ItemList prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuavoTo
{
    public class LanguagePageHeader : GNUIHeader
    {
        [SerializeField]
        private Transform AssetItem;
        [SerializeField]
        private List<GameObject> ItemList;

        public LanguagePageHeader ()
        {
        }
        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
        }

        public override void Init()
        {
            base.Init();

            // Skipped if AssetItem already has children, so a rerun of Init adds nothing.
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
