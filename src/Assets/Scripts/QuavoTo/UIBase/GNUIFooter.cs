namespace QuavoTo
{
    /**
     * MonoBehaviour class for footers (UIManager.ChangeFooter; hidden by deactivating)
     **/
    public class GNUIFooter : GNUIBase
    {
    }
}
