namespace GameStyle
{
    /// <summary>
    /// マスターデータの区分値
    /// </summary>
    public static class GameStyleMasterDefine
    {
        /// <summary>
        /// エピソードの種類（EpisodeMasterData.EpisodeTypeId）
        /// </summary>
        public enum EPISODE_TYPE
        {
            MAIN_STORY = 1,
        }

        /// <summary>
        /// コンテンツの種類（セーブデータのスロット番号）
        /// </summary>
        public enum CONTENTS_TYPE
        {
            STORY = 1,
        }
    }
}
