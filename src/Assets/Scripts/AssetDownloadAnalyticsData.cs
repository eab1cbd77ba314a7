/*
 * Plain data record; when given to AnalyticsHelper.PushData, its public fields become the entry's
 * JSON data and its class name the entry type.
 */
namespace QuavoTo
{
    /// <summary>
    /// チャプターのアセットのダウンロード時間のログ（AnalyticsHelper）。
    /// </summary>
    public class AssetDownloadAnalyticsData
    {
        public int drama_id;
        public int episode_id;
        public int chapter_id;
        public int asset_num;
        public double ms;
    }
}
