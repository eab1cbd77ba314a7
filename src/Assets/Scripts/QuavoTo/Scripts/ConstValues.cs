namespace QuavoTo
{
    /// <summary>
    /// 定数
    /// </summary>
    public static class ConstValues
    {
        /// <summary>
        /// ユーザの資産の種類（資産グループ ID: 2 ルビー, 3 チケット）
        /// </summary>
        public enum UserItemIdType
        {
            KIRA_STAR = 2,
            TICKET = 3,
        }
    }
}
