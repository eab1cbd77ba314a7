/*
 * Header for the top screen. Search switches to the search screen, and Init adds ItemList prefabs
 * to an empty AssetItem. When UseDev is set, it recolours the child named Image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuavoTo
{
    public class TopPageHeader : GNUIHeader
    {
        [SerializeField]
        private Transform AssetItem;
        [SerializeField]
        private List<GameObject> ItemList;

        public TopPageHeader ()
        {
        }
        public void OnSearch()
        {
            UIManager.ChangeScreen("Prefabs/Screens/SearchScreen");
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

            // Sets the child named Image to RGB 144, 175, 196 at full opacity; transform.Find must
            // locate that child.
            if (UserDataManager.Instance.UseDev) {
                GameObject ImageObj = transform.Find("Image").gameObject;
                if (ImageObj != null) {
                    var img = ImageObj.GetComponent<Image>();
                    img.color = new Color32(144, 175, 196, 255);
                }
            }
        }

	}
}
