namespace QuavoTo
{
    /// <summary>
    /// ユーザー行動ログの区分
    /// </summary>
    public static class UserTrackingLog
    {
        /// <summary>
        /// UserClickBehavior.thtype のうち、サムネイルの種類（thumbnail_type_id 1〜6）以外のもの
        /// </summary>
        public enum ThumbnailType
        {
            /// <summary> 初回起動のおすすめドラマ一覧（TutorialRecommendPageWindow） </summary>
            RECOMMEND = 100,
        }
    }
}
