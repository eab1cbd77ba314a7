/*
 * Asset group ids as int constants; ruby and ticket equal ConstValues.UserItemIdType's KIRA_STAR
 * and TICKET values.
 */
namespace QuavoTo
{
    public partial class ApiManager
    {
        /// <summary>
        /// 資産グループ ID（デバッグ付与などに使う）
        /// </summary>
        public static class AssetTypes
        {
            public const int ruby = 2;
            public const int ticket = 3;
            public const int point = 4;
        }
    }
}
