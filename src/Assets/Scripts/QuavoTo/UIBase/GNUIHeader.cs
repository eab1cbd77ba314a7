namespace QuavoTo
{
    /**
     * MonoBehaviour class for headers (UIManager.ChangeHeader; hidden by deactivating)
     **/
    public class GNUIHeader : GNUIBase
    {
    }
}
