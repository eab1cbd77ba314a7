/*
 * Pairs an achievement id string with whether it is unlocked; the constructor sets both, and both
 * can change afterwards.
 */
namespace QuavoTo
{
    public class UserSteamAchievementData
    {
        public UserSteamAchievementData(string _ID, bool _Unlocked)
        {
            ID = _ID;
            Unlocked = _Unlocked;
        }

        public string ID { get; set; }
        public bool Unlocked { get; set; }
    }
}
