namespace QuavoTo
{
    // GameUIManager.Popup; in-game popups go through ModalConfirm and ModalMessage.
    public class PopupUI : GNUIBase
    {
    }
}
