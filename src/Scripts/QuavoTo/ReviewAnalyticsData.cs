namespace QuavoTo
{
    /// <summary>
    /// レビュー依頼（ModalReview）で選ばれた星の数のログ（AnalyticsHelper）。
    /// </summary>
    public class ReviewAnalyticsData
    {
        /// <summary> 星の数（0〜5、0 は未選択） </summary>
        public int star;
    }
}
