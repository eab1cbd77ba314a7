namespace QuavoTo
{
    /**
     * Resources paths of the engine's views, and of the standalone build's config asset.
     * Static fields, not const: PrefabManager.ConfigurePrefabs replaces a path by reflection
     * when Custom/resList lists a file of the same name for the project (or its language).
     **/
    public class ENGINE_V1_COMPONENT
    {
        // StandaloneConfigAsset (GameManager.individualConfig)
        public static string INDIVIDUAL_CNF_FILE = "Custom/sample/IndividualConfig";

        // out-game
        public static string INDIVIDUAL_MAIN_MENU = "Prefabs/Screens/IndividualMainMenu";
        public static string SHOP_HEADER = "Prefabs/Headers/ShopHeader";
        public static string SHOP_HEADER_RUBY_ITEM = "Prefabs/Items/HeaderRubyItem";
        public static string SHOP_HEADER_TICKET_ITEM = "Prefabs/Items/HeaderTicketItem";
        public static string SHOP_RUBY_ITEM = "Prefabs/Items/ShopRubyItem";
        public static string SHOP_TICKET_ITEM = "Prefabs/Items/ShopTicketItem";
        public static string SHOP_EXCHANGE_RUBY_ITEM = "Prefabs/Items/ShopExchangeRubyItem";
        public static string SHOP_EXCHANGE_TICKET_ITEM = "Prefabs/Items/ShopExchangeTicketItem";
        public static string SHOP_EXCHANGE_COIN_ITEM = "Prefabs/Items/ShopExchangeCoinItem";

        // in-game
        public static string GAME_TEXT_UI = "Prefabs/Game/GameTextUI";
        public static string GAME_UI = "Prefabs/Game/GameUI";
        public static string IN_GAME_DEBUG_UI = "Prefabs/Game/InGameDebugUI";
        public static string QUESTION_UI = "Prefabs/Game/QuestionUI";
        public static string CHARACTER_CUSTOMIZATION_UI = "Prefabs/Game/CharacterCustomizationUI";
        public static string GAME_SETTING_UI = "Prefabs/Game/GameSettingUI";
        public static string IN_GAME_SETTINGS_DEBUG_UI = "Prefabs/Modals/ModalDebug";
    }
}
