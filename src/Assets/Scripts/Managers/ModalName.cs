/*
 * Holds the Resources paths that the modal views are loaded from, one public static string per
 * modal, each under Prefabs/Modals and given without a file extension. The last path segment is
 * the prefab's file name. An override replaces the field's value, so code must read the field at
 * load time rather than copy the string early.
 */
namespace QuavoTo
{
    /**
     * Resources paths of the modal views.
     * Static fields, not const: PrefabManager.ConfigurePrefabs replaces a path by reflection
     * when Custom/resList lists a file of the same name for the project (or its language).
     **/
    public class ModalName
    {
        /// <summary>
        /// Each value is relative to a Resources folder, so renaming or moving a prefab means
        /// updating the matching string here.
        /// </summary>
        public static string MODAL_CONFIRM = "Prefabs/Modals/ModalConfirm";
        public static string MODAL_CONFIRM_WITH_TITLE = "Prefabs/Modals/ModalConfirmWithTitle";
        public static string MODAL_MESSAGE = "Prefabs/Modals/ModalMessage";
        public static string MODAL_INPUT = "Prefabs/Modals/ModalInput";
        public static string MODAL_LOADING = "Prefabs/Modals/ModalLoading";
        public static string MODAL_SHOP = "Prefabs/Modals/ModalShop";
        public static string MODAL_NEWS = "Prefabs/Modals/ModalNews";
        public static string MODAL_HEART_PRIZE = "Prefabs/Modals/ModalHeartPrize";
        public static string MODAL_SETTING = "Prefabs/Modals/ModalSetting";
        public static string MODAL_USER_SETTING = "Prefabs/Modals/ModalUserSetting";
        public static string MODAL_LANGUAGE = "Prefabs/Modals/ModalLanguage";
        /// <summary>
        /// Same path as ENGINE_V1_COMPONENT.IN_GAME_SETTINGS_DEBUG_UI, so both load one prefab
        /// unless one field is overridden.
        /// </summary>
        public static string MODAL_DEBUG = "Prefabs/Modals/ModalDebug";
        public static string MODAL_PRODUCT_SETTING = "Prefabs/Modals/ModalProductSetting";
        public static string MODAL_NOT_ENOUGH_TICKET = "Prefabs/Modals/ModalNotEnoughTicket";
        public static string MODAL_NOT_ENOUGH_RUBY = "Prefabs/Modals/ModalNotEnoughRuby";
        public static string MODAL_CHAPTER_START = "Prefabs/Modals/ModalChapterStart";
        public static string MODAL_CHAPTER_RESTART = "Prefabs/Modals/ModalChapterRestart";
        public static string MODAL_CHAPTER_END = "Prefabs/Modals/ModalChapterEnd";
        public static string MODAL_AHEAD_READ = "Prefabs/Modals/ModalAheadRead";
        public static string MODAL_COMING_SOON = "Prefabs/Modals/ModalComingSoon";
        public static string MODAL_CHAPTER_LIST = "Prefabs/Modals/ModalChapterList";
        public static string MODAL_EPISODE_SELECT = "Prefabs/Modals/ModalEpisodeSelect";
        public static string MODAL_REVIEW = "Prefabs/Modals/ModalReview";
        public static string MODAL_SURVEY = "Prefabs/Modals/ModalSurvey";
        public static string MODAL_DRAMA_RECOMMEND = "Prefabs/Modals/ModalDramaRecommend";
        /// <summary>
        /// Unlike the other fields, this name has no MODAL_ prefix, and its prefab name
        /// (ModalGameStory) differs from the field name; DynamicVScrollText's comment ties that
        /// modal to the story log.
        /// </summary>
        public static string STORY_MODAL_UI = "Prefabs/Modals/ModalGameStory";
    }
}
