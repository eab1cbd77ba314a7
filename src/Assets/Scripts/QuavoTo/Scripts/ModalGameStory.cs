/*
 * Shows a scrollable story log that joins the history log with the text currently on screen. Show
 * loads the prefab under the modal parent for the current scene, adds this component and opens it
 * through the matching manager. Init runs Remap, which adds the scroll components at runtime and
 * wires the prototype item, and then LoadUI, which fills the text and connects both ways of
 * closing.
 */
using System;
using Mosframe;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class ModalGameStory:GNUIModal
	{
	    private const string SCROLL_CONTENT = "ScrollView";

	    private const string BTN_CLOSE = "BtnClose";

	    private const string PROTOTYPE_ITEM = "Prototype Item";

	    private const string ITEM_LINE = "Title";

	    private DynamicVScrollText ScrollView;

	    private DynamicScrollTextItem PrototypeItem;

	    private Button btnClose;

	    public override void Init()
	    {
	        base.Init();
	        Remap();
	        LoadUI();
	    }

	    public override void Remap()
	    {
	        // The scroll behaviour and handle sizing are added as components here, not taken from
	        // the prefab.
	        ScrollView = transform.Child(SCROLL_CONTENT).gameObject.AddComponent<DynamicVScrollText>();
	        ScrollView.gameObject.AddComponent<ScrollbarHandleSize>();

	        PrototypeItem = transform.Child(PROTOTYPE_ITEM).gameObject.AddComponent<DynamicScrollTextItem>();
	        // The prototype's "Title" Text becomes the line that each scroll item writes into.
	        PrototypeItem.line = PrototypeItem.transform.Child<Text>(ITEM_LINE);
	        ScrollView.itemPrototype = PrototypeItem.GetComponent<RectTransform>();
	        btnClose = transform.Child<Button>(BTN_CLOSE);

	        ScrollView.gameObject.SetActive(true);
	    }

	    private void AddNewLine(ref string text, int count)
	    {
	        for(int i = 0; i < count; i++)
	        {
	            text += Environment.NewLine;
	        }
	    }

	    private void LoadUI()
	    {
	        string text = string.Empty;
	        // The text is the history log, one newline and the current context text, then two
	        // newlines. For "A" and "B" the result is "A", newline, "B", newline, newline.
	        text += GameManager.Instance.GetHistoryLog();
	        AddNewLine(ref text, 1);
	        text += GameUIManager.Instance.GameText.context.text;
	        AddNewLine(ref text, 2);
	        ScrollView.Load(text);
	        // Resizing the window closes the modal, the same as the close button.
	        ScrollView.windowResizeEvent = Close;
	        btnClose.onClick.AddListener(Close);
	        // Layout is forced before and after setting the scrollbar to 0, so the value is
	        // applied to the size of the loaded text.
	        Canvas.ForceUpdateCanvases();
	        ScrollView.GetComponentInChildren<Scrollbar>().value = 0.0f;
	        Canvas.ForceUpdateCanvases();
	    }

	    private void onBtnClick(Button btn)
	    {
	        iTween.PunchScale(btn.gameObject, new Vector3(0.8f, 0.5f, 0.0f), 0.4f);
	        // For a name starting with "Btn", the rest of the name is invoked with zero delay, so
	        // "BtnClose" schedules Close.
	        if(btn.name.Left(3) == "Btn")
	        {
	            Invoke(btn.name.Substring(3), 0);
	        }
	    }
	    #region メニューリスト用
	    private void Close()
	    {
	        Hide();
	    }
	    #endregion

	    public static void Show()
	    {
	        // In game the modal goes under GameUIManager's ModalWrap, and otherwise under
	        // UIManager's m_ModalObj.
	        var parent = GameManager.Instance.IsInGame ? GameUIManager.Instance.ModalWrap : UIManager.Instance.m_ModalObj;

	        PrefabManager.LoadPrefab(
	                ModalName.STORY_MODAL_UI,
	                parent,
	                instance => {
	                    var gameStory = instance.AddComponent<ModalGameStory>();
	                    if(GameManager.Instance.IsInGame)
	                    {
	                        GameUIManager.ShowModal(gameStory);
	                    }
	                    else
	                    {
	                        UIManager.ShowModal(gameStory);
	                    }
	                }
	        );
	    }
	}
}
