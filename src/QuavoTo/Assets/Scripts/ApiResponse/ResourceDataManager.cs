namespace QuavoTo
{
    /// <summary>
    /// リソース（サムネイル画像）の種類。DramaMasterData / EpisodeMasterData.GetUrl に渡す。
    /// </summary>
    public static class ResourceDataManager
    {
        public static class RESOURCE_TYPE
        {
            /// <summary> 一覧に表示する中サイズのサムネイル </summary>
            public const int THUMBNAIL_M = 4;
        }
    }
}
