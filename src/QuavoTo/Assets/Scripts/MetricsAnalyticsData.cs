/*
 * Holds one metrics log entry: a chapter id and an episode id, with a key and a value.
 */
namespace QuavoTo
{
    /// <summary>
    /// スクリプトの metrics コマンドで送るログ（AnalyticsHelper）。
    /// </summary>
    public class MetricsAnalyticsData
    {
        public int chapter_id;
        public int episode_id;
        public string key;
        public string value;
    }
}
