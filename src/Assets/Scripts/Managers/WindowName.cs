/*
 * Resources paths of the three window prefabs, all under Prefabs/Windows; plain static fields, so
 * any code may reassign them.
 */
namespace QuavoTo
{
    /**
     * Resources paths of the window views (UIManager.ChangeWindow)
     **/
    public class WindowName
    {
        public static string PRODUCT_PAGE = "Prefabs/Windows/ProductPageWindow";
        public static string EPISODE_PAGE = "Prefabs/Windows/EpisodePageWindow";
        public static string CHARACTER_PAGE = "Prefabs/Windows/CharacterPageWindow";
    }
}
