namespace QuavoTo
{
    /// <summary>
    /// サムネイル（ドラマ・エピソード）をタップした時のログ（AnalyticsHelper）。
    /// DramaGroup / TutorialRecommendPageWindow が作り、DramaGroupItem / TutorialThumbnailItem がタップ時に送る。
    /// </summary>
    public class UserClickBehavior
    {
        /// <summary> ドラマ ID </summary>
        public int did;
        /// <summary> エピソード ID（ドラマのサムネイルなら 0） </summary>
        public int eid;
        /// <summary> サムネイルの種類（thumbnail_type_id、または UserTrackingLog.ThumbnailType） </summary>
        public int thtype;
        /// <summary> 表示していたグループ名 </summary>
        public string group;
        /// <summary> グループ内の並び順（1 から） </summary>
        public int order;
    }
}
