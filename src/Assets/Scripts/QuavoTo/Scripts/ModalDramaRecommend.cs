/*
 * Shows a modal of recommendation rows. Each row is cloned from one of four hidden templates
 * chosen by RowType, and each item is cloned from the template's "Item" child. Remap finds the
 * templates by name, hides them and moves them beside RowsContent. Load then instantiates one row
 * per entry into RowsContent and fills it with LoadItems. Text rows only show text. Other rows
 * download an image for each item and open the item's url when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mosframe;
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo
{
	public class ModalDramaRecommend : GNUIModal
	{
	    /// <summary>
	    /// Chooses the template a row is cloned from. TEXT rows get text only, and the other three
	    /// kinds get clickable image items.
	    /// </summary>
	    public enum RowType
	    {
	        TEXT,
	        SINGLE,
	        MULTI,
	        ICONS
	    }
	    const string ROW_CONT = "RowsCont";
	    const string ROW_SINGLE = "RowSingle";
	    const string ROW_TEXT = "RowText";
	    const string ROW_MULTI = "RowMulti";
	    const string ROW_ICONS = "RowIcons";
	    const string ITEM = "Item";

	    const string BTN_BLOCK = "block";
	    Button BtnBlock;

	    public Transform RowsContent;
	    public Transform RowSingle;
	    public Transform RowText;
	    public Transform RowMulti;
	    public Transform RowIcons;

	    /// <summary>
	    /// The items of a row are placed in list order.
	    /// </summary>
	    public class Row
	    {
	        public RowType rowType;
	        public List<Item> items = new List<Item>();
	    }

	    /// <summary>
	    /// Text rows use text. Image rows use texturePath for the download and url for the click.
	    /// </summary>
	    public struct Item
	    {
	        public string text;
	        public string texturePath;
	        public string url;
	    }

	    public List<Item> itemList = new List<Item>();
	    public override void Init()
	    {
	        base.Init();
	        Remap();
	    }

	    public override void ExecuteAfterOneFrame()
	    {
	        base.ExecuteAfterOneFrame();
	    }

	    /// <summary>
	    /// Looks up a child by name, stores it through the ref parameter, sets whether it is active
	    /// and returns it so the caller can reparent it in the same statement.
	    /// </summary>
	    Transform Assign(ref Transform to, string name, bool active = false)
	    {
	        to = transform.Child(name);
	        to.gameObject.SetActive(active);
	        return to;
	    }

	    public override void Remap()
	    {
	        // Each template is moved under RowsContent's parent. Because the templates sit beside
	        // RowsContent and not inside it, the DestroyChildren call in Clear leaves them in
	        // place.
	        Assign(ref RowsContent, ROW_CONT, true).parent = RowsContent.parent;
	        Assign(ref RowSingle, ROW_SINGLE, false).parent = RowsContent.parent;
	        Assign(ref RowText, ROW_TEXT, false).parent = RowsContent.parent;
	        Assign(ref RowMulti, ROW_MULTI, false).parent = RowsContent.parent;
	        Assign(ref RowIcons, ROW_ICONS, false).parent = RowsContent.parent;
	        BtnBlock = transform.Child<Button>(BTN_BLOCK);
	        // The "block" button is optional. When it exists, clicking it hides the modal.
	        if(BtnBlock)
	        {
	            BtnBlock.onClick.AddListener(Hide);
	        }
	    }

	    public void LoadItems(Row rowData, Transform row)
	    {
	        // Clones the row's "Item" child once per entry under the same parent. The template is
	        // then destroyed at once, so only the filled clones are left in the row.
	        Transform item = row.Child(ITEM);
	        rowData.items.ForEach(itemData => {
	            var newItem = Instantiate(item, default(Vector3), default(Quaternion), item.parent);
	            if(rowData.rowType == RowType.TEXT)
	            {
	                newItem.GetComponentInChildren<Text>(true).text = itemData.text;
	            }
	            else
	            {
	                // Each closure captures its own itemData and newItem, so every button opens
	                // its own url and receives its own sprite.
	                newItem.GetComponent<Button>().onClick.AddListener(() => OnItemClick(itemData));
	                Action<Sprite> onLoad = spr => {
	                    newItem.GetComponentInChildren<Button>().image.overrideSprite = spr;
	                };
	                // The sprite arrives asynchronously. Until then the button keeps its existing
	                // image.
	                LoadTexture(onLoad, itemData.texturePath);
	            }
	            newItem.gameObject.SetActive(true);
	        });
	        DestroyImmediate(item.gameObject);
	    }
	    public void Load(List<Row> rows)
	    {
	        rows.ForEach(rowData => {
	            Transform row = null;
	            // An unlisted RowType leaves row null, and that entry is skipped.
	            switch(rowData.rowType)
	            {
	            case RowType.TEXT:
	                row = Instantiate(RowText, default(Vector3), default(Quaternion), RowsContent);
	                break;
	            case RowType.SINGLE:
	                row = Instantiate(RowSingle, default(Vector3), default(Quaternion), RowsContent);
	                break;
	            case RowType.MULTI:
	                row = Instantiate(RowMulti, default(Vector3), default(Quaternion), RowsContent);
	                break;
	            case RowType.ICONS:
	                row = Instantiate(RowIcons, default(Vector3), default(Quaternion), RowsContent);
	                break;
	            }
	            if(row != null)
	            {
	                LoadItems(rowData, row);
	                // Clones copy the template's inactive state from Remap, so the row is shown
	                // only after its items are filled.
	                row.gameObject.SetActive(true);
	            }
	        });
	    }
	    public void Clear()
	    {
	        RowsContent.DestroyChildren();
	    }
	    #region DummyLoad
	    public void LoadTexture(Action<Sprite> onLoad, string path)
	    {
	        Dictionary<string, object> param = new Dictionary<string, object>();
	        // Asks DownloadManager for up to 5 retries and passes null for the remaining two
	        // callbacks.
	        param.Add("retry", 5);
	        DownloadManager.Instance.DownloadTexture(
	            path,
	            param,
	            tex => onLoad(Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero)),
	            null,
	            null);
	    }
	    public void Load(List<RecommendDramaData> dramas)
	    {
	        // Old rows are cleared first, so repeated loads replace the content instead of adding
	        // to it.
	        Clear();
	        List<Row> rowDataList = new List<Row>();
	        foreach(var drama in dramas)
	        {
	        }
	        Load(rowDataList);
	    }
	    void OnItemClick(Item item)
	    {
	        Application.OpenURL(item.url);
	    }
	    #endregion
	    public static ModalDramaRecommend Show()
	    {
	        if(GameManager.Instance.IsInGame)
	        {
	            // Opens the modal through the manager that matches the current scene and returns
	            // its ModalDramaRecommend component.
	            return GameUIManager.ShowModal<ModalDramaRecommend>(ModalName.MODAL_DRAMA_RECOMMEND).GetComponent<ModalDramaRecommend>();
	        }
	        else
	        {
	            return UIManager.ShowModal<ModalDramaRecommend>(ModalName.MODAL_DRAMA_RECOMMEND).GetComponent<ModalDramaRecommend>();
	        }
	    }
	}
}
