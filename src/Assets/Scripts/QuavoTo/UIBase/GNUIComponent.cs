namespace QuavoTo
{
    /**
     * MonoBehaviour class for items (list rows, header items) loaded into a screen, window or modal
     **/
    public class GNUIComponent : GNUIBase
    {
    }
}
