namespace QuavoTo
{
    /**
     * Resources paths of the in-game component views (GameUIManager.LoadComponents).
     * Static fields, not const: PrefabManager.ConfigurePrefabs may replace them by reflection.
     **/
    public class GAME_COMPONENT
    {
        public static string LOADING_UI = "Prefabs/Game/LoadingUI";
        public static string FADE_SCREEN_UI = "Prefabs/Game/FadeScreenUI";
    }
}
